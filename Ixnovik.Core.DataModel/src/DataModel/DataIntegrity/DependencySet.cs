/*
 * Builds the list of foreign-key links between the listed models once per process and lets callers
 * look them up from either end. The static Instance runs the private constructor, which hands each
 * model type to DependencySetBuilder and keeps the copy it returns. Lookups filter that list by
 * exact Type equality. An exception from the builder, such as a missing global key, surfaces as a
 * TypeInitializationException on first use of the class.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class DependencySet
	{
		public static readonly DependencySet Instance = new DependencySet();

		private List<Dependency> dependencies;

		private DependencySet()
		{
			dependencies = new List<Dependency>();

			LoadValidationClasses();
		}

		/// <summary>
		/// Only links on the models listed here are known; a model left out yields no dependencies
		/// in either lookup.
		/// </summary>
		private void LoadValidationClasses()
		{
			var builder = new DependencySetBuilder();

			builder.AddModel<Account>();
			builder.AddModel<User>();
			builder.AddModel<AccountWorkingDay>();
			builder.AddModel<Address>();
			builder.AddModel<Location>();
			builder.AddModel<Appointment>();
			builder.AddModel<Company>();
			builder.AddModel<CompanyPermission>();
			builder.AddModel<Contact>();
			builder.AddModel<Email>();
			builder.AddModel<ExtraInfoMetadata>();
			builder.AddModel<KeepAliveInfo>();
			builder.AddModel<Note>();
			builder.AddModel<Opportunity>();
			builder.AddModel<OpportunityInvite>();
			builder.AddModel<OpportunityRevoke>();
			builder.AddModel<Phone>();
			builder.AddModel<PhoneCall>();
			builder.AddModel<Proposal>();
			builder.AddModel<ProposalAppraisal>();
			builder.AddModel<ProposalExtraInfo>();
			builder.AddModel<Scheduling>();
			builder.AddModel<SendEmail>();
			builder.AddModel<Suggestion>();
			builder.AddModel<Tag>();
			builder.AddModel<TagAttribution>();
			builder.AddModel<UserInOfficeEvent>();
			builder.AddModel<UserBreakInfo>();
			builder.AddModel<Visit>();
			builder.AddModel<AppointmentConfirmationEmail>();
			builder.AddModel<ArbitraryMessage>();
			builder.AddModel<CustomFormData>();
			builder.AddModel<CustomFormDataMedia>();
			builder.AddModel<AppointmentFormData>();
			builder.AddModel<GoalAttributionStats>();
			builder.AddModel<UserStats>();
			builder.AddModel<StatsChampions>();
			builder.AddModel<Achievement>();
			builder.AddModel<UnlockedAchievement>();

			dependencies = builder.GetDependencies();
		}

		/// <summary>
		/// Returns a lazy filter over the list, so it is evaluated again on each enumeration;
		/// subclasses of entityType do not match.
		/// </summary>
		public IEnumerable<Dependency> GetByReferencedModel(System.Type entityType)
		{
			return dependencies.Where(d => { return d.ReferencedModelType == entityType; });
		}

		public IEnumerable<Dependency> GetByReferencingModel(System.Type entityType)
		{
			return dependencies.Where(d => { return d.ReferencingModelType == entityType; });
		}
	}
}
