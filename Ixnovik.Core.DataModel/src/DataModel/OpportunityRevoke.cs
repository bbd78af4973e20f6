/*
 * Records a revoke on an opportunity: the opportunity, the user who revoked it, a second user link
 * named Revokes, and the revoke date. Each relationship is kept twice, as a local foreign key that
 * SQLite-Net Extensions uses to load the related object and as a nullable indexed global id, so an
 * unset global id is stored as NULL.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Core.DataModel.Serializers;
using System.Linq.Expressions;

namespace Ixnovik.Core.DataModel
{
	public class OpportunityRevoke: BaseModel
	{
		[ForeignKeyAttribute(typeof(Opportunity))]
		public int LocalOpportunityId { get; set; }

		[Indexed]
		public int? GlobalOpportunityId { get; set; }

		[ManyToOne("LocalOpportunityId")]
		public Opportunity Opportunity { get; set; }


		[ForeignKeyAttribute(typeof(User))]
		public int LocalRevokedById { get; set; }

		[Indexed]
		public int? GlobalRevokedById { get; set; }

		/// <summary>
		/// The key name given to ManyToOne ties this property to LocalRevokedById; it is needed
		/// because the class has two User foreign keys and each navigation property must use its
		/// own.
		/// </summary>
		[ManyToOne("LocalRevokedById")]
		public User RevokedBy { get; set;}


		[ForeignKeyAttribute(typeof(User))]
		public int LocalRevokesId { get; set; }

		[Indexed]
		public int? GlobalRevokesId { get; set; }

		[ManyToOne("LocalRevokesId")]
		public User Revokes { get; set;}

		[SerializeDateOnly]
		public DateTime RevokedDate { get; set; }
	}
}
