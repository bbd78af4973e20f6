using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using Ixnovik.Core;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class NavigationTests
    {
        class Screens : IMvxViewDispatcher
        {
            public readonly List<MvxViewModelRequest> Shown = new List<MvxViewModelRequest>();
            public bool ShowViewModel(MvxViewModelRequest request) { Shown.Add(request); return true; }
            public bool ChangePresentation(MvxPresentationHint hint) => true;
            public bool RequestMainThreadAction(Action action) { action(); return true; }
        }

        public NavigationTests(Database database)
        {
            CoreHost.Start();
        }

        [Fact]
        public void Opening_a_suggestion_from_the_list_hands_its_id_to_the_name_that_Init_reads()
        {
            var screens = new Screens();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(screens);

            new SuggestionsViewModel().ShowSuggestion.Execute(new SuggestionCellViewModel { LocalId = 7 });

            var request = Assert.Single(screens.Shown);
            Assert.Equal(typeof(SuggestionViewModel), request.ViewModelType);
            var init = request.ViewModelType.GetMethods().Single(m => m.Name == "Init" && m.GetParameters().Length > 0 && m.DeclaringType == request.ViewModelType);
            var values = request.ParameterValues;
            Assert.All(values.Keys, key => Assert.Contains(key, init.GetParameters().Select(p => p.Name)));
            Assert.Equal("7", values["LocalId"]);
        }
    }
}
