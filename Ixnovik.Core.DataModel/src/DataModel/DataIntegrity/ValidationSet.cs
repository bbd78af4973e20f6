/*
 * Keeps one integrity check per model type and sends an IDualPrimaryKey entity to the check
 * registered for its exact runtime type. The static Instance builds the list once in the private
 * constructor. Each LoadClass call wraps a typed check in delegates that cast the untyped entity
 * back to its model type. CanPublish looks up the wrapper and calls its publish delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class ValidationSet
	{
		/// <summary>
		/// Removes the generic parameter so that checks for different model types can share one
		/// list. ValidatingType is the lookup key, and Validator keeps the original check object.
		/// </summary>
		private class ValidationWrapper
		{
			public Type ValidatingType;
			public Func<IDualPrimaryKey, bool> IsValid;
			public Func<IDualPrimaryKey, bool> CanPublish;
			public Func<IDualPrimaryKey, bool> CanReceive;
			public object Validator;
		}

		public static readonly ValidationSet Instance = new ValidationSet();

		private List<ValidationWrapper> validations;

		private ValidationSet()
		{
			validations = new List<ValidationWrapper>();

			LoadValidationClasses();
		}

		private void LoadValidationClasses()
		{
			LoadClass(new AccountIntegrityCheck());
			LoadClass(new UserIntegrityCheck());
			LoadClass(new AccountWorkingDayIntegrityCheck());
			LoadClass(new AddressIntegrityCheck());
			LoadClass(new AppointmentIntegrityCheck());
			LoadClass(new CompanyIntegrityCheck());
			LoadClass(new CompanyPermissionIntegrityCheck());
			LoadClass(new ContactIntegrityCheck());
			LoadClass(new EmailIntegrityCheck());
			LoadClass(new KeepAliveInfoIntegrityCheck());
			LoadClass(new LocationIntegrityCheck());
			LoadClass(new NoteIntegrityCheck());
			LoadClass(new OpportunityIntegrityCheck());
			LoadClass(new OpportunityInviteIntegrityCheck());
			LoadClass(new OpportunityRevokeIntegrityCheck());
			LoadClass(new PhoneIntegrityCheck());
			LoadClass(new PhoneCallIntegrityCheck());
			LoadClass(new ProposalIntegrityCheck());
			LoadClass(new ProposalApraisalIntegrityCheck());
			LoadClass(new SchedulingIntegrityCheck());
			LoadClass(new SendEmailIntegrityCheck());
			LoadClass(new SuggestionIntegrityCheck());
			LoadClass(new TagIntegrityCheck());
			LoadClass(new TagAttributionIntegrityCheck());
			LoadClass(new UserInOfficeEventIntegrityCheck());
			LoadClass(new UserBreakInfoIntegrityCheck());
			LoadClass(new VisitIntegrityCheck());
			LoadClass(new TagAttributionIntegrityCheck());
			LoadClass(new ExtraInfoMetadataIntegrityCheck());
			LoadClass(new ProposalExtraInfoIntegrityCheck());
			LoadClass(new AppointmentConfirmationEmailIntegrityCheck());
			LoadClass(new CustomFormDataIntegrityCheck());
			LoadClass(new CustomFormDataMediaIntegrityCheck());
			LoadClass(new AppointmentFormDataIntegrityCheck());
			LoadClass(new GoalAttributionStatsIntegrityCheck());
			LoadClass(new UnlockedAchievementIntegrityCheck());
			LoadClass(new ArbitraryMessageIntegrityCheck());
		}

		private void LoadClass<T>(ITypedIntegrityCheck<T> val)
		{
			// The casts cannot fail on the CanPublish path, because a wrapper is only picked when
			// its ValidatingType equals the element's runtime type.
			validations.Add(new ValidationWrapper
			{
				ValidatingType = typeof(T),
				IsValid = x => val.IsValid((T)x),
				CanPublish = x => val.CanPublish((T)x),
				CanReceive = x => val.CanReceive((T)x),
				Validator = val
			});
		}

        public bool CanPublish(IDualPrimaryKey element)
        {
            Type elementType = element.GetType();

            // Matching is by exact type, so a subclass of a registered model finds no wrapper and
            // First throws InvalidOperationException. A null element throws at GetType.
            return this.validations.First(x => x.ValidatingType == elementType).CanPublish(element);
        }
    }
}
