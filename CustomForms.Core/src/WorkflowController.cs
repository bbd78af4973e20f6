/*
 * Drives navigation through the form's pages. The workflow JSON becomes one expression per page
 * name, plus "#start"; evaluating it yields the next page name, and "end" closes the form. Visited
 * pages are kept in order on a stack whose last entry is normally CurrentPage. Next validates and
 * saves before pushing, Previous saves and pops, and GoToPage repeats these silently before
 * raising one event. Handlers may throw AbortPageChangeException to cancel a move.
 */
namespace CustomForms.Core
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CustomForms.Core.Expressions;
    using CustomForms.Core.Extensions;

    public class WorkflowController : IDisposable
    {
        public Context Context { get; private set; }
        private List<KeyValuePair<string, Node>> Workflow { get; set; }
        public PageController CurrentPage { get; private set; }
        public string InitialPage { get; private set; }
        public List<PageMenuItem> PagesMenu { get; private set; }
        public int StackCount { get { return stack.Count; } }
        /// <summary>
        /// Any failure, such as a null CurrentPage after finishing or a page with no workflow
        /// entry, reads as false.
        /// </summary>
        public bool IsLastPage
        {
            get
            {
                try
                {
                    var nextPageName = GetNextPage(CurrentPage.Name);

                    return nextPageName.Equals("end");
                }
                catch
                {
                    return false;
                }
            }
        }

        private List<PageController> stack = new List<PageController>();
        private bool IsFinished { get; set; }

        public event EventHandler PageCreated;
        public event EventHandler Started;
        public event EventHandler Finished;
        public event EventHandler Advanced;
        public event EventHandler Back;

        /// <summary>
        /// Requires a "#start" workflow entry; without one, First in GetNextPage throws
        /// InvalidOperationException.
        /// </summary>
        public WorkflowController(string rawJson)
        {
            Context = new Context(rawJson);
            Workflow = Expression.ParseExpressions(this.Context, this.Context.Workflow);
            InitialPage = GetNextPage("#start");
        }

        /// <summary>
        /// Numbers pages from 0 along the chain: start→A, A→B, B→end gives A as 0 and B as 1. The
        /// chain must reach "end" for the loop to stop.
        /// </summary>
        void LoadPagesMenu()
        {
            var id = 0;

            this.PagesMenu = new List<PageMenuItem>();

            var name = this.InitialPage;

            while (!name.Equals("end"))
            {
                var definition = GetPageDefinition(name);
                var pageJson = JObject.Parse(definition);
                var title = pageJson.Value<string>("title");
                var page = new PageMenuItem(id++, name, title);

                this.PagesMenu.Add(page);

                name = GetNextPage(name);
            }
        }

        public void Start ()
        {
            CreatePage (InitialPage);

            Started.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves the current page and returns to the first page; while that page is still stacked,
        /// GoToPage reaches it by stepping back.
        /// </summary>
        public void Restart ()
        {
            this.UpdateData();

            var nextPageName = GetNextPage("#start");

            GoToPage(nextPageName);
        }

        /// <summary>
        /// Afterwards CurrentPage is null, so Next and Previous throw InvalidOperationException.
        /// </summary>
        public bool Finish ()
        {
            if (!CurrentPage.Validate())
            {
                return false;
            }

            this.UpdateData();

            this.CurrentPage = null;

            this.Finished?.Raise(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Splits media out of the page data. For page "p1" with Data {name, media},
        /// Context.Data.p1 gets a clone without media and Context.Data.media.p1 gets the media.
        /// Cloning keeps CurrentPage.Data intact, and PageController later reads the media back
        /// from there.
        /// </summary>
        void UpdateData ()
        {
            var media = this.CurrentPage.Data["media"] as JObject;

            if (media != null)
            {
                var data = (JObject)this.CurrentPage.Data.DeepClone();

                data.Remove("media");

                var mediaData = this.Context.Data["media"] as JObject ?? new JObject();

                mediaData.UpdateKey(CurrentPage.Name, media);

                Context.Data.UpdateKey("media", mediaData);
                Context.Data.UpdateKey(CurrentPage.Name, data);
            }
            else
            {
                Context.Data.UpdateKey(CurrentPage.Name, CurrentPage.Data);
            }
        }

        /// <summary>
        /// CurrentPage is set and PageCreated raised before the push. If a PageCreated handler
        /// aborts, the page is never pushed, and Next's catch disposes it and restores the last
        /// stacked page.
        /// </summary>
        void CreatePage (string pageName, bool triggerEvents = true)
        {
            if (stack.Find (item => item.Name.Equals (pageName)) == null)
            {
                var definition = GetPageDefinition (pageName);

                CurrentPage = new PageController (this.Context, pageName, definition);

                CurrentPage.CreateFields ();
            }
            else
            {
                throw new InvalidOperationException ("Page is already in the stack");
            }

            if (triggerEvents)
            {
                PageCreated.Raise (CurrentPage, EventArgs.Empty);
            }

            AddToStack ();
        }

        string GetPageDefinition (string pageName)
        {
            return Context.Pages[pageName].ToString();
        }

        /// <summary>
        /// The node is evaluated against a deep copy of the workflow JSON rather than the form
        /// data, so evaluation leaves Context.Workflow unchanged. A page without an entry makes
        /// First throw InvalidOperationException.
        /// </summary>
        string GetNextPage (string currentPage)
        {
            var item = Workflow
                .Where(item1 => item1.Key == currentPage)
                .First();

            var data = this.Context.Workflow.DeepClone() as JObject;

            return item.Value.Evaluate(currentPage, data).ToString();
        }

        /// <summary>
        /// With preventWorflowFinish set, reaching "end" returns false after the data is saved and
        /// leaves the workflow unfinished, which is how GoForwardsToPage keeps a jump from
        /// finishing the form. Passing triggerEvents false suppresses PageCreated and Advanced.
        /// </summary>
        public bool Next (bool triggerEvents = true, bool preventWorflowFinish = false)
        {
            if (CurrentPage == null)
            {
                throw new InvalidOperationException ("CurrentPage is not set");
            }

            try
            {
                if (CurrentPage.Validate())
                {
                    UpdateData();

                    var nextPageName = GetNextPage(CurrentPage.Name);

                    if (nextPageName.Equals("end"))
                    {
                        if (preventWorflowFinish)
                        {
                            return false;
                        }

                        IsFinished = true;

                        CurrentPage = null;

                        this.Finished?.Raise (this, new EventArgs ());
                    }
                    else
                    {
                        CreatePage (nextPageName, triggerEvents);

                        if (triggerEvents)
                        {
                            this.Advanced?.Raise(this, new EventArgs());
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (AbortPageChangeException)
            {
                RemoveFromStack();

                CurrentPage = stack.Last();

                return false;
            }
        }

        void AddToStack ()
        {
            stack.Add (CurrentPage);
        }

        void RemoveFromStack ()
        {
            CurrentPage.Dispose ();
            stack.Remove (CurrentPage);
        }

        /// <summary>
        /// Validation runs for its effect on Errors and ValidationFailed, but its result does not
        /// block going back. An abort from ValidationFailed changes nothing; one from Back arrives
        /// after the move, so the earlier page is already current.
        /// </summary>
        public bool Previous (bool triggerEvents = true)
        {
            if (CurrentPage == null)
            {
                throw new InvalidOperationException ("CurrentPage is not set");
            }

            try
            {
                CurrentPage.Validate();
                UpdateData();

                RemoveFromStack ();

                // True only when the popped page was the last one stacked; false is then returned
                // without picking a new current page.
                if (stack.Count - 1 < 0)
                {
                    return false;
                }

                CurrentPage = stack.Last ();

                if (triggerEvents)
                {
                    this.Back?.Raise (this, new EventArgs ());
                }

                return true;
            }
            catch (AbortPageChangeException)
            {
                return false;
            }
        }

        /// <summary>
        /// A page already on the stack is reached by stepping back; any other page is reached by
        /// stepping forward along the workflow.
        /// </summary>
        public void GoToPage (string pageName)
        {
            if (CurrentPage.Name.Equals (pageName))
            {
                return;
            }

            var index = stack.FindIndex (item => item.Name.Equals (pageName));

            if (index == -1)
            {
                GoForwardsToPage (pageName);
            }
            else if (index < stack.Count)
            {
                GoBackwardsToPage (index);
            }
            else
            {
                GoForwardsToPage (index);
            }
        }

        /// <summary>
        /// Calls Next silently until the target is current, stopping on failed validation, an
        /// abort, or when "end" comes next. With stack [A], A→B→C and target C, two calls create B
        /// and C, then PageCreated and Advanced fire once for C. A target off the path stops at the
        /// last page before "end".
        /// </summary>
        void GoForwardsToPage (string pageName)
        {
            while (!CurrentPage.Name.Equals (pageName))
            {
                var success = Next (false, true);

                if (!success || IsFinished)
                    break;
            }

            try
            {
                PageCreated.Raise (CurrentPage, new EventArgs ());
                Advanced.Raise (this, new EventArgs ());
            }
            catch (AbortPageChangeException)
            {
            }
        }

        /// <summary>
        /// For stack [A, B, C, D] and index 1, i takes 3 and then 2, so two pops leave B current
        /// before Back fires once.
        /// </summary>
        void GoBackwardsToPage (int index)
        {
            for (int i = stack.Count - 1; i > index; i--)
            {
                var success = Previous (false);

                if (!success)
                    break;
            }

            try
            {
                Back.Raise (this, new EventArgs ());
            }
            catch (AbortPageChangeException)
            {
            }
        }

        /// <summary>
        /// Runs Next index minus stack.Count times, e.g. twice for 2 stacked pages and index 4. On
        /// a failure Advanced fires before the break, and again with PageCreated afterwards.
        /// </summary>
        void GoForwardsToPage (int index)
        {
            for (int i = stack.Count; i < index; i++)
            {
                var success = Next (false);

                if (!success)
                {
                    Advanced.Raise (this, new EventArgs ());
                    break;
                }
            }

            try
            {
                PageCreated.Raise (CurrentPage, new EventArgs ());
                Advanced.Raise (this, new EventArgs ());
            }
            catch (AbortPageChangeException)
            {
            }
        }

        /// <summary>
        /// Afterwards CurrentPage is null, so Next and Previous throw InvalidOperationException.
        /// </summary>
        public void Dispose()
        {
            CurrentPage?.Dispose ();
            CurrentPage = null;
        }
    }
}
