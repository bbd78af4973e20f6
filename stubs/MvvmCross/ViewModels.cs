// Stand-in for MvvmCross 3's Cirrious.MvvmCross.ViewModels: property-change notification, view
// models and their navigation, commands, bundles and requests, the application and its start, and
// the default view-model locator, which builds a view model and calls its Init with the request's
// values by parameter name.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(GetPropertyName(property));
        }

        public void RaisePropertyChanged(string whichProperty)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        /// <summary>
        /// An empty property name tells listeners that every property may have changed.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Handlers run at once on the calling thread in this stub, whereas MvvmCross 3 by default
        /// marshals the notification onto the UI thread through its main-thread dispatcher.
        /// </summary>
        public void RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, changedArgs);
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body;
            var unary = body as UnaryExpression;
            if (unary != null)
                body = unary.Operand;
            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must name a property", "property");
            return member.Member.Name;
        }
    }

    public class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// The dispatcher is looked up in the IoC container on every use, so a missing registration
        /// throws here. MvvmCross 3 instead reads the current main-thread dispatcher and has
        /// ShowViewModel return false when there is none.
        /// </summary>
        protected IMvxViewDispatcher ViewDispatcher
        {
            get { return Mvx.Resolve<IMvxViewDispatcher>(); }
        }

        /// <summary>
        /// Asks the view dispatcher to show the view model, with the parameter object's values (an
        /// anonymous object, a dictionary or a bundle) as the request's parameters.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null,
                                                 IMvxBundle presentationBundle = null,
                                                 MvxRequestedBy requestedBy = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle, requestedBy);
        }

        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null,
                                     IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null)
        {
            var request = new MvxViewModelRequest(viewModelType,
                                                  new MvxBundle(parameterValuesObject.ToSimplePropertyDictionary()),
                                                  presentationBundle,
                                                  requestedBy ?? MvxRequestedBy.UserAction);
            return ViewDispatcher.ShowViewModel(request);
        }

        protected bool ChangePresentation(MvxPresentationHint hint)
        {
            return ViewDispatcher.ChangePresentation(hint);
        }
    }

    public interface IMvxViewModel
    {
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public void Init(IMvxBundle parameters)
        {
            InitFromBundle(parameters);
        }

        public void ReloadState(IMvxBundle state)
        {
            ReloadFromBundle(state);
        }

        public virtual void Start()
        {
        }

        protected virtual void InitFromBundle(IMvxBundle parameters)
        {
        }

        protected virtual void ReloadFromBundle(IMvxBundle state)
        {
        }

        /// <summary>
        /// Asks the view dispatcher to close the view that shows the view model.
        /// </summary>
        protected bool Close(IMvxViewModel viewModel)
        {
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }

    public class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; private set; }
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute();
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class MvxCommand<T> : IMvxCommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(Cast(parameter));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute(Cast(parameter));
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
        }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle() : this(null)
        {
        }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data == null ? new Dictionary<string, string>() : new Dictionary<string, string>(data);
        }

        public IDictionary<string, string> Data { get; private set; }
    }

    public enum MvxRequestedByType
    {
        Unknown,
        UserAction,
        Other
    }

    public class MvxRequestedBy
    {
        public static readonly MvxRequestedBy Unknown = new MvxRequestedBy(MvxRequestedByType.Unknown);
        public static readonly MvxRequestedBy UserAction = new MvxRequestedBy(MvxRequestedByType.UserAction);

        public MvxRequestedBy(MvxRequestedByType type, string additionalInfo = null)
        {
            Type = type;
            AdditionalInfo = additionalInfo;
        }

        public MvxRequestedByType Type { get; private set; }
        public string AdditionalInfo { get; private set; }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest()
        {
        }

        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle,
                                   MvxRequestedBy requestedBy)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle == null ? null : parameterBundle.Data;
            PresentationValues = presentationBundle == null ? null : presentationBundle.Data;
            RequestedBy = requestedBy;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
        public MvxRequestedBy RequestedBy { get; set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest(IMvxBundle parameterBundle, IMvxBundle presentationBundle, MvxRequestedBy requestedBy)
            : base(typeof(TViewModel), parameterBundle, presentationBundle, requestedBy)
        {
        }
    }

    public interface IMvxViewModelLocator
    {
        IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState);
    }

    /// <summary>
    /// Builds the view model by constructor injection, then runs InitFromBundle, the Init methods
    /// with the parameters by name, ReloadState and Start when there is saved state, and Start.
    /// </summary>
    public class MvxDefaultViewModelLocator : IMvxViewModelLocator
    {
        public virtual IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(viewModelType);
            var parameters = parameterValues ?? new MvxBundle();
            viewModel.Init(parameters);
            viewModel.CallBundleMethods("Init", parameters);
            if (savedState != null)
            {
                viewModel.ReloadState(savedState);
                viewModel.CallBundleMethods("ReloadState", savedState);
            }
            viewModel.Start();
            return viewModel;
        }
    }

    public interface IMvxViewModelLocatorCollection
    {
        IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request);
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        private readonly IMvxViewModelLocatorCollection locators;

        public MvxViewModelLoader(IMvxViewModelLocatorCollection locators)
        {
            this.locators = locators;
        }

        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, IMvxBundle savedState)
        {
            var locator = locators.FindViewModelLocator(request);
            return locator.Load(request.ViewModelType, new MvxBundle(request.ParameterValues), savedState);
        }
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public interface IMvxApplication : IMvxViewModelLocatorCollection
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        private IMvxViewModelLocator defaultLocator;

        public virtual void Initialize()
        {
        }

        public IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request)
        {
            return defaultLocator ?? (defaultLocator = CreateDefaultViewModelLocator());
        }

        protected virtual IMvxViewModelLocator CreateDefaultViewModelLocator()
        {
            return new MvxDefaultViewModelLocator();
        }

        /// <summary>
        /// The creatable types of the application's own assembly.
        /// </summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return GetType().Assembly.CreatableTypes();
        }

        /// <summary>
        /// The start is read back by the platform through the IoC container as IMvxAppStart.
        /// </summary>
        protected void RegisterAppStart(IMvxAppStart appStart)
        {
            Mvx.RegisterSingleton<IMvxAppStart>(appStart);
        }
    }
}
