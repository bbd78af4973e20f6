/*
 * Pairs a Region with an identifier and exposes entered and left events, which callers raise
 * through the two Perform methods. Subscribing and unsubscribing lock on the backing event's
 * current delegate.
 */
using System;

namespace Cyroto.MvxPlugins.Location.Core
{
    public class RegionRadar
    {
        public RegionRadar(Region region)
        {
            Identifier = Guid.NewGuid().ToString();
            this.Region = region;
        }

        /// <summary>
        /// Runs the first constructor, then replaces its generated GUID with the given identifier.
        /// </summary>
        public RegionRadar(Region region, string identifier) : this(region)
        {
            Identifier = identifier;
        }

        public event EventHandler RegionEntered
        {
            add { lock (RegionEnteredEvent) { RegionEnteredEvent += value; } }
            remove { lock (RegionEnteredEvent) { RegionEnteredEvent -= value; } }
        }

        public event EventHandler RegionLeft
        {
            add { lock (RegionLeftEvent) { RegionLeftEvent += value; } }
            remove { lock (RegionLeftEvent) { RegionLeftEvent -= value; } }
        }

        /// <summary>
        /// Starts with an empty delegate, so raising the event with no subscribers does nothing
        /// instead of throwing.
        /// </summary>
        protected event EventHandler RegionEnteredEvent = delegate { };

        protected event EventHandler RegionLeftEvent = delegate { };

        public Region Region { get; private set; }
        public string Identifier { get; private set; }

        public void PerformRegionEntered()
        {
            RegionEnteredEvent(this, new EventArgs());
        }

        public void PerformRegionLeft()
        {
            RegionLeftEvent(this, new EventArgs());
        }
    }
}
