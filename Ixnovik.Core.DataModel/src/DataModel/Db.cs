/*
 * Db wraps IxnovikDatabase calls for storing a record and for loading one by local id, by global
 * id, or together with its related children. The lookups follow one pattern: an id of 0 returns
 * default(T) without querying, and an InvalidOperationException from the connection is logged as a
 * warning naming the type and id and then also becomes default(T). DiscoverAndGetWithChildren
 * picks a generic overload from the record's runtime type, which reaches the connection-taking
 * GetWithChildren through the overload that opens its own connection. GetChild looks up a property
 * by name through reflection and fills it on the entity over a fresh connection.
 */
using System;
using System.Reflection;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;

namespace Ixnovik.Core.DataModel
{
    /// <summary>
    /// Static helpers; each call opens and disposes its own connection unless one is passed in.
    /// </summary>
    public static class Db
    {
        /// <summary>
        /// Calls the connection's Save with only the entity. Unlike BaseModel.Save, it sets no
        /// modification timestamp, opens no transaction and adds no publishing-queue entry of its
        /// own.
        /// </summary>
        public static void Save(IDualPrimaryKey entity)
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                conn.Save(entity);
            }
        }

        public static T Get<T>(int localId) where T : IDualPrimaryKey, new()
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                try
                {
                    // A zero id means an unsaved record, so default is returned without a lookup.
                    if (localId == 0)
                        return default(T);

                    return conn.GetByLocalId<T>(localId);
                }
                catch (InvalidOperationException)
                {
                    Mvx.Warning("{0} not found -> pk {1}", typeof(T).Name, localId);
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Mirrors Get but matches on GlobalId. For example, GetByGlobalId&lt;Company&gt;(0) opens
        /// a connection but returns default before any query is made.
        /// </summary>
        public static T GetByGlobalId<T>(int globalId) where T : IDualPrimaryKey, new()
        {
            using (var conn = IxnovikDatabase.GetConnection())
            {
                try
                {
                    if (globalId == 0)
                        return default(T);

                    return conn.GetByGlobalId<T>(globalId);
                }
                catch (InvalidOperationException)
                {
                    Mvx.Warning("{0} not found -> pk {1}", typeof(T).Name, globalId);
                    return default(T);
                }
            }
        }

        /// <summary>
        /// Opens and disposes a connection only for this load and hands it to the overload below.
        /// Use that overload instead when already inside a connection or transaction.
        /// </summary>
        public static T GetWithChildren<T>(int pk) where T : new()
        {
            using (var conn = IxnovikDatabase.GetConnection ())
            {
                return GetWithChildren<T>(pk, conn);
            }
        }

        /// <summary>
        /// Takes the caller's connection so the load can share that caller's connection or
        /// transaction.
        /// </summary>
        public static T GetWithChildren<T>(int pk, IxnovikDatabase conn) where T : new()
        {
            try
            {
                // Follows the same convention as Get: key 0 stands for an unsaved record, so
                // nothing is loaded.
                if (pk == 0)
                    return default(T);

                return conn.GetWithChildren<T>(pk);
            }
            catch (InvalidOperationException)
            {
                Mvx.Warning("{0} not found -> pk {1}", typeof(T).Name, pk);
                return default(T);
            }
        }

        /// <summary>
        /// Reloads by entry.LocalId, so an entry that was never saved (LocalId 0) yields default
        /// rather than the entry itself.
        /// </summary>
        public static T GetWithChildren<T>(T entry) where T : IDualPrimaryKey, new ()
        {
            return GetWithChildren<T> (entry.LocalId);
        }

        /// <summary>
        /// Reloads a record with its children by its runtime type; each new model type must be
        /// added here, otherwise an exception is thrown.
        /// </summary>
        public static IDualPrimaryKey DiscoverAndGetWithChildren(IDualPrimaryKey model)
        {
            // The checks run top to bottom and `is` also matches derived types. A model whose
            // class derives from one listed here is reloaded as that listed type, so a subtype
            // needs its own check placed above its base.
            if (model is AccountWorkingDay)
                return GetWithChildren<AccountWorkingDay>(model.LocalId);

			if (model is Address)
				return GetWithChildren<Address>(model.LocalId);

            if (model is Appointment)
                return GetWithChildren<Appointment>(model.LocalId);

            if (model is Company)
                return GetWithChildren<Company>(model.LocalId);

            if (model is CompanyPermission)
                return GetWithChildren<CompanyPermission>(model.LocalId);

            if (model is Contact)
                return GetWithChildren<Contact>(model.LocalId);

            if (model is Email)
                return GetWithChildren<Email>(model.LocalId);

            if (model is KeepAliveInfo)
                return GetWithChildren<KeepAliveInfo>(model.LocalId);

            if (model is Location)
                return GetWithChildren<Location>(model.LocalId);

            if (model is Note)
                return GetWithChildren<Note>(model.LocalId);

            if (model is Opportunity)
                return GetWithChildren<Opportunity>(model.LocalId);

            if (model is OpportunityInvite)
                return GetWithChildren<OpportunityInvite>(model.LocalId);

            if (model is Phone)
                return GetWithChildren<Phone>(model.LocalId);

            if (model is PhoneCall)
                return GetWithChildren<PhoneCall>(model.LocalId);

            if (model is Proposal)
                return GetWithChildren<Proposal>(model.LocalId);

			if (model is ProposalAppraisal)
				return GetWithChildren<ProposalAppraisal>(model.LocalId);

            if (model is Scheduling)
                return GetWithChildren<Scheduling>(model.LocalId);

            if (model is SendEmail)
                return GetWithChildren<SendEmail>(model.LocalId);

            if (model is Suggestion)
                return GetWithChildren<Suggestion>(model.LocalId);

            if (model is Tag)
                return GetWithChildren<Tag>(model.LocalId);

            if (model is TagAttribution)
                return GetWithChildren<TagAttribution>(model.LocalId);

            if (model is UserInOfficeEvent)
                return GetWithChildren<UserInOfficeEvent>(model.LocalId);

            if (model is UserBreakInfo)
                return GetWithChildren<UserBreakInfo>(model.LocalId);

            if (model is Visit)
                return GetWithChildren<Visit>(model.LocalId);

			if (model is CustomForm)
				return GetWithChildren<CustomForm>(model.LocalId);

			if (model is CustomFormData)
				return GetWithChildren<CustomFormData>(model.LocalId);

			if (model is CustomFormDataMedia)
				return GetWithChildren<CustomFormDataMedia>(model.LocalId);

			if (model is AppointmentFormData)
				return GetWithChildren<AppointmentFormData>(model.LocalId);

			if (model is GoalAttributionStats)
				return GetWithChildren<GoalAttributionStats>(model.LocalId);
			if (model is UserStats)
				return GetWithChildren<UserStats>(model.LocalId);
			if (model is StatsChampions)
				return GetWithChildren<StatsChampions>(model.LocalId);
			if (model is Achievement)
				return GetWithChildren<Achievement>(model.LocalId);
			if (model is UnlockedAchievement)
				return GetWithChildren<UnlockedAchievement>(model.LocalId);

			// This type is returned as given and is not reloaded from the database.
			if (model is DummyModel)
				return model;

            throw new Exception("can't refresh this type");
        }

        public static void GetChild<E>(E entity, string property)
        {
            // Throws when the property name does not exist on E, because a null PropertyInfo is
            // passed on.
            GetChild(entity, typeof(E).GetRuntimeProperty(property));
        }

        static void GetChild<E>(E entity, PropertyInfo property)
        {
            // A null entity has nothing to fill, so no connection is opened.
            if (entity == null)
            {
                return;
            }
            using (var conn = IxnovikDatabase.GetConnection())
            {
                try
                {
                    conn.GetChild(ref entity, property);
                }
                catch (InvalidOperationException)
                {
                    // A failed child load is only logged, so the caller continues with no
                    // exception and no sign of the failure other than the warning.
                    Mvx.Warning("{0} not found -> {1}", typeof(E).Name, property.Name);
                }
            }
        }
    }
}
