/*
 * Checks a note's links. IsValid needs Account, Author, Appointment and Company loaded. CanPublish
 * needs a global author id and at least one of the global appointment, company or opportunity ids.
 * CanReceive needs every local id it reads to be nonzero, the opportunity included.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class NoteIntegrityCheck : ITypedIntegrityCheck<Note>
    {
        public bool IsValid(Note note)
        {
            if (note.Account == null)
            {
                return false;
            }

            if (note.Author == null)
            {
                return false;
            }

            if (note.Appointment == null)
            {
                return false;
            }

            if (note.Company == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Note note)
        {
            if (note.GlobalAuthorId == 0)
            {
                return false;
            }

            // Any one parent is enough here: GlobalAppointmentId 0, GlobalCompanyId 0 and
            // GlobalOpportunityId 12 passes.
            if (note.GlobalAppointmentId == 0 && note.GlobalCompanyId == 0 && note.GlobalOpportunityId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Note note)
        {
            if (note.LocalAccountId == 0)
            {
                return false;
            }

            if (note.LocalAuthorId == 0)
            {
                return false;
            }

            // Unlike CanPublish, each of these three local parents is required on its own, so a
            // note with only LocalOpportunityId set is refused.
            if (note.LocalAppointmentId == 0)
            {
                return false;
            }

            if (note.LocalCompanyId == 0)
            {
                return false;
            }

            if (note.LocalOpportunityId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
