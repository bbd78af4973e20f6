using System;
using Cirrious.MvvmCross.ViewModels;

namespace Ixnovik.Core.Signals
{
    /// <summary>
    /// A view model that tells, once it has saved, who registered with IxnovikViewLocator.ConnectPostSave.
    /// </summary>
    public interface IPostSaveSignal
    {
        event Action<IMvxViewModel> PostSave;
    }
}
