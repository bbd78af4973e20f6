/*
 * Checks that choosing a suggestion cell sends exactly one navigation request, to
 * SuggestionViewModel, whose parameter names all match parameters of that view model's own Init
 * overload, with the cell's local id passed as the string "7".
 */
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class NavigationTests
    {
        readonly Screen screen;

        public NavigationTests(Database database)
        {
            screen = Screen.Start();
        }

        [Fact]
        public void Opening_a_suggestion_from_the_list_hands_its_id_to_the_name_that_Init_reads()
        {
            new SuggestionsViewModel().ShowSuggestion.Execute(new SuggestionCellViewModel { LocalId = 7 });

            var request = screen.Next<MvxViewModelRequest>();
            Assert.Empty(screen.Rest);
            Assert.Equal(typeof(SuggestionViewModel), request.ViewModelType);
            // Single throws unless exactly one Init with parameters is declared on the view model
            // itself, so a second such overload fails this test.
            var init = request.ViewModelType.GetMethods().Single(m => m.Name == "Init" && m.GetParameters().Length > 0 && m.DeclaringType == request.ViewModelType);
            var values = request.ParameterValues;
            Assert.All(values.Keys, key => Assert.Contains(key, init.GetParameters().Select(p => p.Name)));
            Assert.Equal("7", values["LocalId"]);
        }
    }
}
