/*
 * Cell view model for a User. Its title is the first and last name joined by a space, and the
 * Model property hides the base one with a User-typed view.
 */
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core
{
    public class UserCellViewModel : BaseCellViewModel
    {

        public override string Title
        {
            get
            {
                // A null name part counts as empty, so a first name alone gives that name plus a
                // trailing space.
                return Model.FirstName + " " + Model.LastName;
            }
        }

        public User Model
        {
            get { return base.Model as User; }
            set { base.Model = value; }
        }

        public UserCellViewModel() : base(new User())
        {

        }

        public UserCellViewModel(User model) : base(model)
        {
        }
    }
}
