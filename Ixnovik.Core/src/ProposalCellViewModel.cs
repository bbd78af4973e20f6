/*
 * Cell view model that exposes a Proposal for display and editing: a formatted value, the creation
 * and expiry dates, and a one-line status summary. It also offers commands to open the proposal's
 * detail screen and to pick a new expiry period. The proposal lives in the base class's Model. The
 * constructor reloads it with its children from the database when it has a local id, then builds
 * rules that check the external app code and the value. When no expiry date is set, 30 days after
 * the creation date is used for display and for the expired summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Validations;
using Cyroto.MvxPlugins.UI.Core;

namespace Ixnovik.Core
{
    public class ProposalCellViewModel : BaseCellViewModel, IFormValidate
    {
        public Proposal Proposal
        {
            get { return Model as Proposal; }
            set { Model = value; }
        }

        /// <summary>
        /// Built in SetupValidation; IsValid runs every rule again on each read, so the result is
        /// never cached.
        /// </summary>
        private FormValidation validation;

        public bool IsValid
        {
            get { return validation.Validate(); }
        }

        public Dictionary<string, ValidationItem> Errors { get; set; }

        public string ExternalAppCode
        {
            get
            {
                return Proposal.ExternalAppCode;
            }
            set
            {
            }
        }

        public string ExpiresOn
        {
            get
            {
                // DateTime.MinValue means no expiry was set. The fallback is the creation day,
                // with its time of day dropped, plus 30 days.
                DateTime expiracy = Proposal.ExpiresOn == DateTime.MinValue ? Proposal.CreatedAt.Date + TimeSpan.FromDays(30) : Proposal.ExpiresOn;

                // The order is fixed as day, month, year, but the "/" in a custom format becomes
                // the current culture's date separator.
                return expiracy.ToString("dd/MM/yyyy");
            }
        }

        public string Details
        {
            get
            {

                DateTime dateUsed;
                // The date follows the status. Open uses the creation date, expired uses the same
                // expiry fallback as ExpiresOn, and any other status uses the modified date.
                switch (Proposal.Status)
                {
                    case "O":
                        dateUsed = Proposal.CreatedAt;
                        break;
                    case "E":
                        DateTime expiracy = Proposal.ExpiresOn == DateTime.MinValue ? Proposal.CreatedAt.Date + TimeSpan.FromDays(30) : Proposal.ExpiresOn;
                        dateUsed = expiracy;
                        break;

                    default:
                        dateUsed = Proposal.ModifiedAt;
                        break;

                }

                string textBase;
                // An unknown status code falls back to the "modified on" text and logs an error,
                // so the cell still renders.
                switch (Proposal.Status)
                {

                    case "O":
                        textBase = Localization.LocalizeText("proposal_open_on");
                        break;
                    case "A":
                        textBase = Localization.LocalizeText("proposal_accepted_on");
                        break;
                    case "C":
                        textBase = Localization.LocalizeText("proposal_canceled_on");
                        break;
                    case "D":
                        textBase = Localization.LocalizeText("proposal_denied_on");
                        break;
                    case "E":
                        textBase = Localization.LocalizeText("proposal_expired_on");
                        break;
                    default:
                        textBase = Localization.LocalizeText("proposal_modified_on");
                        Mvx.Error("Unknown Proposal Status: " + Proposal.Status);
                        break;


                }

                // The date fills {0} of the localized text. With a zero value, FormattedValue is
                // empty and the line begins with " - ".
                return FormattedValue + " - " + string.Format(textBase, dateUsed.ToString("dd/MM/yyyy"));
            }
            set
            {
            }

        }

        public string FormattedCreatedAt
        {
            get { return Proposal.CreatedAt.ToString("dd/MM/yyyy"); }
        }

        public string FormattedValue
        {
            get
            {
                // Zero shows as blank, so a zero value and an unset value look the same.
                if (Proposal.Value == decimal.Zero)
                {
                    return string.Empty;
                }

                // {0:C} formats as currency in the current culture, symbol included.
                return string.Format("{0:C}", Proposal.Value);
            }

            set
            {
                // Parses with the current culture and the default number style, which does not
                // accept a currency symbol, so the text must be a plain number.
                Proposal.Value = decimal.Parse(value);
            }
        }

        public string ParsedValue
        {
            get
            {
                // Invariant culture keeps the decimal point a dot, for example 1234.5, whatever
                // the device locale.
                return Proposal.Value.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                // Null or empty text means zero; any other text that is not a number throws
                // FormatException.
                if (string.IsNullOrEmpty(value))
                {
                    Proposal.Value = decimal.Zero;
                }
                else
                {
                    Proposal.Value = decimal.Parse(value, CultureInfo.InvariantCulture);
                }
            }
        }

        public ProposalCellViewModel() : this(new Proposal())
        {
        }

        public ProposalCellViewModel(Proposal proposal) : base(proposal)
        {
            // A positive local id means a stored row. It is reloaded with its children and
            // replaces the instance that was passed in.
            if (proposal.LocalId > 0)
            {
                Proposal = Db.GetWithChildren<Proposal>(proposal);
            }

            SetupValidation();
        }

        private void SetupValidation()
        {
            validation = new FormValidation(this);
            // The lambdas read Proposal when validation runs, so they follow any later change of
            // Model.
            validation.AddValidation(new StringValidation(() => Proposal.ExternalAppCode));
            validation.AddValidation(new NumberValidation(() => Proposal.Value));
        }

        public ICommand ShowProposal
        {
            get
            {
                // A new command is built on each read of the property.
                return new MvxCommand(() =>
                {
                    var bundle = new MvxBundle(new Dictionary<string, string>()
                    {
                        {"LocalProposalId", Proposal.LocalId.ToString()}
                    });
                    var request = new MvxViewModelRequest(typeof(ProposalViewModel), bundle, null, null);

                    Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(request);

                });
            }

        }

        public ICommand ShowExpirationPicker
        {
            get
            {
                return new MvxCommand(() =>
                {
                    var diasFormat = Localization.LocalizeText("x_days");
                    IListItemPickerBuilder builder = Mvx.Resolve<IListItemPickerBuilder>();
                    ListItemPicker picker = builder.Create();
                    picker.Title = Localization.LocalizeText("expires_on");
                    // Each choice is a boxed TimeSpan key labelled with its TotalDays; for
                    // example, 15 days fills the format string with 15.
                    picker.Items = Proposal.ExpirationChoices.ToDictionary(item => (object)item,
                        item => string.Format(diasFormat, item.TotalDays));
                    picker.OnItemSelected = (obj) =>
                    {
                        var duration = (TimeSpan)obj;
                        // Expiry counts from today's date at midnight, not from the creation date;
                        // for example, a 30-day choice gives today plus 30 days.
                        Proposal.ExpiresOn = DateTime.Now.Date + duration;
                        RaisePropertyChanged(() => ExpiresOn);
                    };
                    builder.Show(picker);
                });
            }
        }
    }
}
