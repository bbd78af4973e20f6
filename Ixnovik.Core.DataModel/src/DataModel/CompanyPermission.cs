/*
 * Links a user to a company that user is allowed to see, recording who created the link and when.
 * Company's allowed-to-user queries match these rows on LocalUserId and LocalCompanyId and skip
 * the ones with WasDeleted set.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    public class CompanyPermission : BaseModel
    {
        [ForeignKey(typeof(Company))]
        public int LocalCompanyId { get; set; }

        [Indexed]
        public int GlobalCompanyId { get; set; }

        [ManyToOne("LocalCompanyId")]
        public Company Company { get; set; }


        [ForeignKey(typeof(User))]
        public int LocalUserId { get; set; }

        [Indexed]
        public int GlobalUserId { get; set; }

        [ManyToOne("LocalUserId")]
        public User User { get; set; }


        [ForeignKey(typeof(User))]
        public int LocalCreatedById { get; set; }

        [Indexed]
        public int GlobalCreatedById { get; set; }

        [ManyToOne("LocalCreatedById")]
        public User CreatedBy { get; set; }


        /// <summary>
        /// No constructor here sets this, unlike the modification time set by BaseModel.
        /// </summary>
        public DateTime CreationTimestamp { get; set; }
    }
}
