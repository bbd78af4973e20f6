/*
 * Carries a notification's title, message and MvvmCross view model request. Tag and Id can be set
 * only through SetUpdateInfo, which also sets HasUpdateInfo to true.
 */
namespace Mirevo.MvxPlugins.Application
{
    using Cirrious.MvvmCross.ViewModels;

    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public MvxViewModelRequest Request { get; set; }
        public bool HasUpdateInfo { get; private set; }
        public string Tag { get; private set; }
        public int Id { get; private set; }

        public void SetUpdateInfo(string tag, int id)
        {
            HasUpdateInfo = true;
            Tag = tag;
            Id = id;
        }
    }
}
