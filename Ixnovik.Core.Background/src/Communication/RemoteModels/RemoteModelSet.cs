/*
 * Holds the single registry of remote models, mapping local types to remote names together with
 * their sync flags. The private constructor fills the list once, in a fixed order, when the static
 * Instance is first initialized. Lookups by remote name, local type or type name scan that list
 * and return the first match or null. SynchronizingModelsCount counts the entries that take part
 * in initial sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.Background.Communication.RemoteModels
{
    public class RemoteModelSet
    {
        /// <summary>
        /// The list is filled during static initialization, so a RemoteModel&lt;T&gt; whose T lacks
        /// IDualPrimaryKey makes this type fail to initialize.
        /// </summary>
        public static readonly RemoteModelSet Instance = new RemoteModelSet();

        List<IRemoteModel> remoteModels;

        RemoteModelSet()
        {
            remoteModels = new List<IRemoteModel>();
            LoadRemoteModels();
        }

        private void LoadRemoteModels()
        {
            // Names follow an "app.model" form, and the generic-relation content types used by
            // NoteRemoteModel and PhoneRemoteModel, such as "crm.company", match these names.
            this.remoteModels.Add(new RemoteModel<Account>("common.account"));
            this.remoteModels.Add(new AccountWorkingDayRemoteModel("common.accountworkingday"));
            this.remoteModels.Add(new RemoteModel<User>("common.userprofile"));
            this.remoteModels.Add(new RemoteModel<Company>("crm.company"));
            this.remoteModels.Add(new RemoteModel<CompanyPermission>("crm.companypermission"));
            this.remoteModels.Add(new AddressRemoteModel("crm.address"));
            this.remoteModels.Add(new RemoteModel<Location>("geolocation.location"));
            this.remoteModels.Add(new RemoteModel<Contact>("crm.contact"));
            this.remoteModels.Add(new RemoteModel<Opportunity>("crm.opportunity"));
            this.remoteModels.Add(new RemoteModel<OpportunityInvite>("crm.opportunityinvite"));
            // The object initializer overrides the flags after construction: this model is left
            // out of initial sync, and no publish response is expected.
            this.remoteModels.Add(new RemoteModel<OpportunityRevoke>("crm.opportunityrevoke") { SkipInitialSync = true, ExpectsPublishResponse = false });
            this.remoteModels.Add(new RemoteModel<Proposal>("crm.proposal"));
            this.remoteModels.Add(new RemoteModel<ProposalAppraisal>("crm.proposalappraisal"));
            this.remoteModels.Add(new RemoteModel<Appointment>("calendr.appointment"));
            this.remoteModels.Add(new RemoteModel<Scheduling>("calendr.scheduling"));
            this.remoteModels.Add(new RemoteModel<Visit>("calendr.visit"));
            this.remoteModels.Add(new RemoteModel<PhoneCall>("calendr.phonecall"));
            this.remoteModels.Add(new RemoteModel<ExtraInfoMetadata>("common.extrainfometadata"));
            this.remoteModels.Add(new RemoteModel<ProposalExtraInfo>("crm.proposalextrainfo"));
            this.remoteModels.Add(new RemoteModel<Suggestion>("suggestions.suggestion"));
            this.remoteModels.Add(new TagRemoteModel("tagging.tag"));
            this.remoteModels.Add(new TagAttributionRemoteModel("tagging.tagattribution"));
            this.remoteModels.Add(new EmailRemoteModel("crm.email"));
            this.remoteModels.Add(new PhoneRemoteModel("crm.phone"));
            // Notes are sent without waiting for a publish response and skip initial sync.
            this.remoteModels.Add(new NoteRemoteModel("notes.note") { SkipInitialSync = true, ExpectsPublishResponse = false });
            this.remoteModels.Add(new KeepAliveInfoRemoteModel("sales_fencing.keepaliveinfo") { SkipInitialSync = true, ExpectsPublishResponse = false });
            this.remoteModels.Add(new RemoteModel<UserBreakInfo>("sales_fencing.userbreakinfo"));
            this.remoteModels.Add(new RemoteModel<UserInOfficeEvent>("sales_fencing.userinofficeevent") { SkipInitialSync = true, ExpectsPublishResponse = false });
            this.remoteModels.Add(new RemoteModel<Device>("mobile.device") { SkipInitialSync = true });
            this.remoteModels.Add(new AppointmentConfirmationEmailRemoteModel());
            this.remoteModels.Add(new ArbitraryMessageRemoteModel());
            this.remoteModels.Add(new CustomFormRemoteModel("customforms.customform") { ExpectsPublishResponse = false });
            this.remoteModels.Add(new RemoteModel<CustomFormData>("customforms.customformdata") { SkipInitialSync = true });
            this.remoteModels.Add(new RemoteModel<CustomFormDataMedia>("customforms.customformdatamedia") { SkipInitialSync = true });
            this.remoteModels.Add(new RemoteModel<AppointmentFormData>("calendr.appointmentformdata") { SkipInitialSync = true, ExpectsPublishResponse = false });
            this.remoteModels.Add(new RemoteModel<GoalAttributionStats>("goals.goalattributionstats") { SkipInitialSync = true });
            this.remoteModels.Add(new RemoteModel<UserStats>("sales_fencing.userstats") { SkipInitialSync = true });
            this.remoteModels.Add(new RemoteModel<StatsChampions>("sales_fencing.statschampions") { SkipInitialSync = true });
            this.remoteModels.Add(new AchievementRemoteModel("gamification.achievement"));
            this.remoteModels.Add(new RemoteModel<UnlockedAchievement>("gamification.unlockedachievement"));
        }

        /// <summary>
        /// Returns the internal list itself typed as IEnumerable, in registration order.
        /// </summary>
        public IEnumerable<IRemoteModel> GetModels()
        {
            return this.remoteModels;
        }

        public IRemoteModel GetByRemoteModelName(string resourceName)
        {
            // Matching uses exact, case-sensitive equality; an unknown name gives null.
            return this.remoteModels.FirstOrDefault(x => x.RemoteModelName == resourceName);
        }

        public IRemoteModel Get<T>()
        {
            return this.GetByLocalModelType(typeof(T));
        }

        public IRemoteModel GetByLocalModelType(Type elementType)
        {
            return this.remoteModels.FirstOrDefault(x => x.LocalModel == elementType);
        }

        /// <summary>
        /// Compares only the short type name, so the first of two registered types with the same
        /// name in different namespaces wins.
        /// </summary>
        public IRemoteModel GetByLocalModelTypeName(string typeName)
        {
            return this.remoteModels.FirstOrDefault(x => x.LocalModel.Name == typeName);
        }

        /// <summary>
        /// Counts the entries whose SkipInitialSync is false.
        /// </summary>
        public int SynchronizingModelsCount()
        {
            return this.remoteModels.Count(x => !x.SkipInitialSync);
        }
    }
}
