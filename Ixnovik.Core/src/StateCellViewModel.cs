/*
 * Cell view model for a State. Title reads and writes the state's Name, so editing the title
 * changes the model itself.
 */
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core
{
    public class StateCellViewModel : BaseCellViewModel
    {
        /// <summary>
        /// Returns null when Model holds something other than a State.
        /// </summary>
        public State State
        {
            get { return Model as State; }
            set { Model = value; }
        }

        public override string Title
        {
            get
            {
                return State.Name;
            }
            set
            {
                State.Name = value;
            }
        }

        public StateCellViewModel() : base(new State())
        {

        }

        public StateCellViewModel(State state) : base(state)
        {
        }
    }
}
