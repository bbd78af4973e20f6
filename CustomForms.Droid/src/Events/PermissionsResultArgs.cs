/*
 * Carries a permission request's permissions, grant codes and whether every one was granted.
 */
using System;
using System.Linq;

namespace CustomForms.Droid.Events
{
    public class PermissionsResultArgs : EventArgs
    {
        public string[] Permissions { get; private set; }
        public int[] GrantResults { get; private set; }
        
        public bool GrantedAll { get; private set; }

        public PermissionsResultArgs(string[] permissions, int[] grantResults)
        {
            Permissions = permissions;
            GrantResults = grantResults;

            // Pairs each permission with its grant code by index; empty arrays count as all
            // granted.
            GrantedAll = Permissions.Select((perm, index) => grantResults[index] == (int) Android.Content.PM.Permission.Granted).All(result => result);
        }
    }
}
