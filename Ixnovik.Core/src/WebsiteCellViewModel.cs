/*
 * Cell view model for a website entry held in a DummyModel. ContentValue and Website are two names
 * for the same model field, and Label comes from the model. OpenWebSite hands the current content
 * to the platform's IApplication to open. The parameterless constructor sets a localized "website"
 * label, while the other keeps the model's own label.
 */
using System.Windows.Input;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
    public class WebsiteCellViewModel : BaseCellViewModel
    {
        public DummyModel Model
        {
            get { return base.Model as DummyModel; }
            set { base.Model = value; }
        }

        public string ContentValue
        {
            get { return Model.ContentValue; }
            set { Model.ContentValue = value; }
        }

        public string Label
        {
            get { return Model.Label; }
        }

        public string Website
        {
            get
            {
                return Model.ContentValue;
            }

            set
            {
                Model.ContentValue = value;
            }
        }

        public ICommand OpenWebSite
        {
            get
            {
                // A new command is built on each read. It reads ContentValue when it runs, not
                // when it is created.
                return new MvxCommand(() =>
                {
                    var app = Mvx.Resolve<IApplication>();
                    app.OpenWebSite(Model.ContentValue);
                });
            }
        }

        public WebsiteCellViewModel() : base(new DummyModel())
        {
            Model.Label = Localization.LocalizeText("website");
        }

        public WebsiteCellViewModel(DummyModel model) : base(model)
        {
        }
    }
}
