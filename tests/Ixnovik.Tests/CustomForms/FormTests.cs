/*
 * Tests for the CustomForms engine. One test builds single expressions from JSON and evaluates
 * them against a small context. The other drives a WorkflowController through the visit-report
 * Definition: it fills fields with Set, reads page errors with Errors, and moves with Next,
 * Previous, Restart and Finish. It then rebuilds the form from its saved context, and again with
 * timer fields placed on the notes page.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CustomForms.Core;
using CustomForms.Core.Events;
using CustomForms.Core.Expressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ixnovik.Tests.CustomForms
{
    public class FormTests
    {
        // A visit report: "visit" goes to "order" on a sale and straight to "notes" otherwise.
        const string Definition = @"{
          'workflow': {
            '#start': '#visit',
            'visit': ['switch', [['eq', '$visit.outcome', 'sale'], '#order'], [true, '#notes']],
            'order': '#notes',
            'notes': 'end'
          },
          'pages': {
            'visit': {
              'title': 'Visit',
              'fields': [
                { 'name': 'outcome', 'type': 'single-choice', 'label': 'Outcome',
                  'options': [ { 'option': 'Sale', 'value': 'sale' }, { 'option': 'None', 'value': 'none' } ] },
                { 'name': 'contacted', 'type': 'checkbox', 'label': 'Contacted' },
                { 'name': 'email', 'type': 'email', 'label': 'E-mail' }
              ],
              'required_fields': { 'outcome': true, 'email': ['bool', '$contacted'] },
              'validations': { 'email': ['collect', ['val', ['and', ['reqset', '@value'], ['!match', '^\\S+@\\S+$', '@value']], 'invalid e-mail']] }
            },
            'order': {
              'title': 'Order',
              'fields': [ { 'name': 'quantity', 'type': 'text', 'input-type': 'numeric', 'label': 'Quantity' } ],
              'required_fields': { 'quantity': true },
              'validations': { 'quantity': ['collect', ['val', ['lt', '$quantity', 1], 'at least 1'], ['val', ['gt', ['len', '@value'], 3], 'too long']] }
            },
            'notes': {
              'title': 'Notes',
              'fields': [ { 'name': 'text', 'type': 'text', 'label': 'Notes', 'initial': ['val', ['eq', '$visit.outcome', 'sale'], 'Order taken'] } ]
            }
          }
        }";

        /// <summary>
        /// Takes the first field with that name on the current page only, so First throws if the
        /// page on screen lacks it; Actor.Element is passed as the actor.
        /// </summary>
        static void Set(WorkflowController form, string field, object value) =>
            form.CurrentPage.Fields.First(f => f.Name == field).UpdateValue(value, Actor.Element);

        /// <summary>
        /// Keeps the order and count of CurrentPage.Errors, so the asserts compare the whole error
        /// list, not just one entry.
        /// </summary>
        static string[] Errors(WorkflowController form) =>
            form.CurrentPage.Errors.Select(e => e.Key + ": " + e.Value).ToArray();

        [Fact]
        public void Expressions_evaluate_each_operator_family()
        {
            var context = new Context("{ 'context': { 'p': { 'n': '5', 's': 'abc', 'yes': true, 'tags': ['a', 'b'] } } }");
            var data = context.Data["p"];
            // each entry: [expression, expected result], evaluated for field "s" of page "p"
            var cases = JObject.Parse(@"{
              'gt': [['gt', '$n', 4], true],  'lt': [['lt', '$n', 5], false],
              'gte': [['gte', '$n', 5], true], 'lte': [['lte', '$n', 4], false],
              'eq': [['eq', '$s', 'abc'], true], '!eq': [['!eq', '$s', 'abc'], false],
              'and': [['and', true, ['bool', '$yes']], true], 'or': [['or', false, ['not', '$yes']], false],
              'not': [['not', '$yes'], false], 'reqset': [['reqset', '$missing'], false],
              'in': [['in', 'c', '$tags'], false], 'match': [['match', '^a.c$', '@value'], true],
              'len': [['len', '$s'], 3], 'page': ['#next', 'next'],
              'val': [['val', ['eq', '$s', 'abc'], 'hit'], 'hit'],
              'switch': [['switch', [false, 'x'], [['in', 'a', '$tags'], 'y']], 'y'],
              'collect': [['collect', ['val', false, 'a'], ['val', true, 'b']], ['b']],
              'inList': [['in', 'b', ['a', 'b']], true], 'inEmpty': [['in', 'a', []], false],
              'lenList': [['len', '$tags'], 2], 'valUnset': [['collect', ['val', true, '$missing']], []]
            }");

            foreach (var item in cases.Properties())
            {
                // Every case is evaluated for field "s", so '@value' stands for "abc": 'match'
                // tests '^a.c$' against it and expects true. '$n' holds the string '5', yet 'gt'
                // with 4 is expected to be true.
                var result = Factory.CreateNode(context, item.Value[0]).Evaluate("s", data);
                // DeepEquals lets list results such as collect's ['b'] match a JSON array; the
                // message names the failing case and what it gave.
                Assert.True(JToken.DeepEquals(item.Value[1], JToken.FromObject(result)), item.Name + " gave " + JToken.FromObject(result));
            }
        }

        [Fact]
        public void Form_checks_its_pages_and_follows_its_workflow()
        {
            var form = new WorkflowController(Definition);
            var finished = false;
            // The handler is attached before Start so that Finish further down can raise it.
            form.Finished += (s, e) => finished = true;
            form.Start();
            Assert.Equal("visit", form.CurrentPage.Name);

            // required fields, one of them only when another is set, then the validation
            Assert.False(form.Next());
            // Only outcome is listed, because email is required only through ['bool',
            // '$contacted'], and contacted is not set yet.
            Assert.Equal(new[] { "outcome: O campo \"Outcome\" é obrigatório" }, Errors(form));
            Set(form, "outcome", "sale");
            Set(form, "contacted", true);
            // With contacted true, email becomes required; the empty string counts as unset, so
            // the required message shows rather than the e-mail validation.
            Set(form, "email", "");
            Assert.False(form.Next());
            Assert.Equal(new[] { "email: O campo \"E-mail\" é obrigatório" }, Errors(form));
            // "nobody" has no @, so '!match' on '^\S+@\S+$' holds and collect yields 'invalid
            // e-mail'.
            Set(form, "email", "nobody");
            Assert.False(form.Next());
            Assert.Equal(new[] { "email: invalid e-mail" }, Errors(form));
            Set(form, "email", "rep@example.com");
            // The visit switch sees outcome 'sale' and goes to '#order'.
            Assert.True(form.Next());

            // a sale leads to the order page
            Assert.Equal("order", form.CurrentPage.Name);
            // "0" is below 1, so 'at least 1' blocks Next.
            Set(form, "quantity", "0");
            Assert.False(form.Next());
            Set(form, "quantity", "12345");
            Assert.False(form.Next());
            // "12345" has length 5, above 3, and is not below 1, so only 'too long' is reported.
            Assert.Equal(new[] { "quantity: too long" }, Errors(form));
            Set(form, "quantity", "2");
            Assert.True(form.Next());
            Assert.Equal("notes", form.CurrentPage.Name);
            Assert.True(form.IsLastPage);
            // The notes page's 'initial' sees outcome 'sale' and fills in 'Order taken'.
            Assert.Equal("Order taken", form.CurrentPage.Fields[0].Value);

            // back keeps the answers; a restart returns to the first page, where another outcome skips the order
            Assert.True(form.Previous());
            // Previous returns to the order page with its quantity kept.
            Assert.Equal("2", form.CurrentPage.Fields[0].Value);
            Assert.True(form.Next());
            form.Restart();
            Assert.Equal("visit", form.CurrentPage.Name);
            // After Restart only the visit page is on the stack.
            Assert.Equal(1, form.StackCount);
            Set(form, "outcome", "none");
            // With outcome 'none' the switch's true branch goes straight to '#notes'.
            Assert.True(form.Next());
            Assert.Equal("notes", form.CurrentPage.Name);
            // The 'initial' condition is now false, so the notes field gets no value.
            Assert.Null(form.CurrentPage.Fields[0].Value);

            Assert.True(form.Finish());
            Assert.True(finished);
            Assert.Equal("rep@example.com", (string)form.Context.Data["visit"]["email"]);

            // a form built again with its saved context shows the earlier answers
            var saved = JObject.Parse(Definition);
            // The data goes under 'context', the same key the Context constructor above reads.
            saved["context"] = form.Context.Data;
            var resumed = new WorkflowController(saved.ToString());
            resumed.Start();
            // Field 0 of the visit page is outcome, last set to "none".
            Assert.Equal("none", resumed.CurrentPage.Fields[0].Value);

            // a timer field that the form gives no interval is shown without ticking, and the page opens;
            // one that ticks stops when its page is left back
            var timed = JObject.Parse(Definition);
            timed["pages"]["notes"]["fields"] = JArray.Parse(@"[{ 'name': 'spent', 'type': 'timer', 'label': 'Time', 'label-format': '{0}' },
                { 'name': 'ticking', 'type': 'timer', 'label': 'Ticking', 'label-format': '{0}', 'interval': 50 }]");
            var withTimer = new WorkflowController(timed.ToString());
            withTimer.Start();
            Set(withTimer, "outcome", "none");
            // Next runs on a task with a 5 second limit, so a page that never opens fails the
            // assert instead of hanging the test.
            Assert.True(Task.Run(() => withTimer.Next()).Wait(5000));
            var ticking = withTimer.CurrentPage.Fields[1];
            Assert.True(withTimer.Previous());
            // The label is read 200 ms after leaving the page and again 300 ms later. At a 50 ms
            // interval a running timer would change it several times in between, so equal labels
            // show it stopped.
            Thread.Sleep(200);
            var shown = ticking.Label;
            Thread.Sleep(300);
            Assert.Equal(shown, ticking.Label);
        }
    }
}
