using CustomForms.Core.Extensions;
using Ixnovik.Core.DataModel.DataIntegrity;
using Mvx = Cirrious.CrossCore.Mvx;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ixnovik.Core.DataModel;

namespace Ixnovik.Core.DataModel
{
	/// <summary>
	/// Ensures the conversion a model element's LocalId to
	/// GlobalId, and vice-versa.
	/// </summary>
	public static class DualKeyHelper
	{
		/// <summary>
        /// Gets the model's global ID (LocalId is the primary key).
		/// Reloads the element from the database if necessary.
        /// If the global id is already present, change nothing.
		/// </summary> 
		public static void ReloadDualPrimaryKey(IxnovikDatabase conn, IDualPrimaryKey element)
		{
            ReloadDualPrimaryKey(conn, element, element.GetType());
        }

		/// <summary>
        /// Gets the model's global ID (LocalId is the primary key).
		/// Reloads the element from the database if necessary.
        /// If the global id is already present, change nothing.
		/// </summary> 
		public static void ReloadDualPrimaryKey(IxnovikDatabase conn, IDualPrimaryKey element, Type elementType)
		{
            // The global lookup runs first; when it finds a row, GlobalId is set and the local
            // lookup then returns early, so at most one of the two ids changes per call.
            ReloadGlobalId(conn, element, elementType);
            ReloadLocalId(conn, element, elementType);
        }

		/// <summary>
        /// Gets the model's global ID (LocalId is the primary key).
		/// Reloads the element from the database if necessary.
        /// If the global id is already present, change nothing.
		/// </summary> 
        public static void ReloadGlobalId(IxnovikDatabase conn, IDualPrimaryKey element)
        {
            ReloadGlobalId(conn, element, element.GetType());
        }

        private static void ReloadGlobalId(IxnovikDatabase conn, IDualPrimaryKey element, Type element_type)
        {
            // se localid for zero, nao faz nada
            // se globalid nao for zero, nao faz nada
            if (element.LocalId == 0 || element.GlobalId != 0)
            {
                return;
            }

            // pesquisa o mapping da table no db e utiliza o nome
            //  obtem o id remoto da tabela a partir do da tabela local
            TableMapping mapping = conn.GetMapping(element_type);
            string query = String.Format("select GlobalId from {0} where LocalId = ? ", mapping.TableName);
            // ExecuteScalar yields 0 when no row matches, and the check below leaves the element
            // untouched in that case.
            int remote = conn.ExecuteScalar<int>(query, element.LocalId);
            if (remote > 0)
            {
                element.GlobalId = remote;
            }
        }

		/// <summary>
        /// Gets the model's local ID (identifier in SQLite, also the primary key).
		/// Reloads the element from the database if necessary.
        /// If the local id is already present, change nothing.
		/// </summary> 
        public static void ReloadLocalId(IxnovikDatabase conn, IDualPrimaryKey element)
        {
            ReloadLocalId(conn, element, element.GetType());
        }

        private static void ReloadLocalId(IxnovikDatabase conn, IDualPrimaryKey element, Type element_type)
        {
            // se globalId for 0, nao faz nada
            // se localId nao for 0, nao faz nada
            if (element.GlobalId == 0 || element.LocalId != 0)
            {
                return;
            }

            // pesquisa o mapping da table no db e utiliza o nome
            // SELECT LocalId FROM table.Name WHERE GlobalId = element.GlobalId
            // 	obtem o id local da tabela a partir do da tabela remota
            TableMapping mapping = conn.GetMapping(element_type);
            string query = String.Format("select LocalId from {0} where GlobalId = ? ", mapping.TableName);
            int local = conn.ExecuteScalar<int>(query, element.GlobalId);
            if (local > 0)
            {
                element.LocalId = local;
            }
        }

		/// <summary>
        /// Updates the model represented in the database, setting its GlobalId column 
        /// to the object's GlobalId value.
		/// @pre one should previously set entity.GlobalId with the desired value,
		/// or this will not alter anything.
		/// </summary>
        public static void UpdateGlobalId(IDualPrimaryKey entity, IxnovikDatabase conn)
        {
            string table = conn.GetMapping(entity.GetType()).TableName;
            string query = String.Format("update {0} set GlobalId = ? where LocalId = ?", table);

            // Writes the in-memory GlobalId unconditionally, so a row that already had a GlobalId
            // is overwritten; a 0 here clears it.
            conn.Execute(query, entity.GlobalId, entity.LocalId);
        }

        /// <summary>
        /// Updates a local model represented in the database, setting its GlobalId column 
        /// to a certain value.
        /// This operation will only update if GlobalId was 0.
        /// </summary>
        public static void UpdateGlobalId(Type localType, int localId, int globalId)
        {
            int result;
            using (IxnovikDatabase conn = IxnovikDatabase.GetConnection())
            {
                string table = conn.GetMapping(localType).TableName;
                // The GlobalId = 0 guard makes this a set-once write: a row already holding a
                // GlobalId, or a missing LocalId, affects no row and triggers the exception below.
                string query = String.Format("update {0} set GlobalId = ? where LocalId = ? and GlobalId = 0", table);

                result = conn.Execute(query, globalId, localId);
            }
            if (result < 1) {
                throw new InvalidOperationException("Could not update global id");
            }
        }

		/// <summary>
		/// Iterates through all elements referencing this one, and add proper
		/// global foreign keys to all rows containing references.
		/// </summary>
		/// <param name="entity">
		/// Element that has just been saved.
		/// @pre Assertive.Require(element.GlobalId > 0, "Element must have GlobalId if you're to call this method");
		/// </param>
        public static void CoupleEntitiesReferencingTo(IDualPrimaryKey entity)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetConnection()) {
                CoupleEntitiesReferencingTo(conn, entity);
            }
        }

        public static void CoupleEntitiesReferencingTo(Type localType, int localId)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetConnection()) {
                TableMapping mapping = conn.GetMapping(localType);

                object savedElement = conn.Find(localId, mapping);
                // Find returns null when no row has this LocalId; the cast then passes null on,
                // and the callee dereferences it.
                CoupleEntitiesReferencingTo(conn, (IDualPrimaryKey)savedElement);
            }
        }

        public static void CoupleEntitiesReferencingTo(IxnovikDatabase conn, IDualPrimaryKey entity)
        {
            var dependencies = 
                DependencySet.Instance.GetByReferencedModel(entity.GetType());

            int sum = 0;
            foreach (var dep in dependencies)
            {
                // Each dependency is patched in both directions: rows that only know the local key
                // gain the global one, and rows that only know the global key gain the local one.
                sum += UpdateGlobalForeignKeysReferencingTo(conn, entity, dep);
                sum += UpdateLocalForeignKeysReferencingTo(conn, entity, dep);
            }

            // The sum counts affected rows over both passes, so one row patched in each direction
            // counts twice.
            Mvx.Trace("MqttReceive.ReconstructRelations: reconstructed " + sum + " rows.");
        }

        private static int UpdateGlobalForeignKeysReferencingTo(IxnovikDatabase conn, IDualPrimaryKey entity, Dependency dep)
        {
            // Only fills an empty global FK (0 or NULL); a global FK that is already set is never
            // overwritten.
            string query = string.Format(
                @"UPDATE {0} SET {1} = ? WHERE {2} = ? AND ({1} = 0 OR {1} IS NULL)",
                dep.ReferencingModelName,
                dep.GlobalForeignKeyName, 
                dep.LocalForeignKeyName
            );

            // With GlobalId 0 this writes 0 over 0, so the entity needs its GlobalId before this
            // call to have any effect.
            return conn.Execute(query, entity.GlobalId, entity.LocalId);
        }

        private static int UpdateLocalForeignKeysReferencingTo(IxnovikDatabase conn, IDualPrimaryKey entity, Dependency dep)
        {
            // Mirror of the global pass: matches on the global FK and fills only an empty local
            // FK.
            string query = string.Format(
                @"UPDATE {0} SET {1} = ? WHERE {2} = ? AND ({1} = 0 OR {1} IS NULL)",
                dep.ReferencingModelName,
                dep.LocalForeignKeyName, 
                dep.GlobalForeignKeyName
            );

            return conn.Execute(query, entity.LocalId, entity.GlobalId);
        }

		/// <summary>
		/// Iterates through all elements referencing this one, and add proper
		/// LOCAL foreign keys based in the GLOBAL ones to all rows that contain such referenceas KEY_GLOBAL
		/// foreign keys.
		/// </summary>
        public static int CoupleAllLocalForeignKeysReferencingTo(Type modelType)
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetConnection()) {
                
                return CoupleAllLocalForeignKeysReferencingTo(conn, modelType);
            }
        }

        public static int CoupleAllLocalForeignKeysReferencingTo(IxnovikDatabase conn, Type modelType)
        {
            var dependencies = DependencySet.Instance.GetByReferencedModel(modelType);

            int sum = 0;
            foreach (var dep in dependencies) {
                sum += UpdateAllLocalForeignKeysReferencingTo(conn, dep);
            }

            return sum;
        }

        private static int UpdateAllLocalForeignKeysReferencingTo(IxnovikDatabase conn, Dependency dep)
        {
            // Recomputes the local FK of every referencing row whose global FK matches some
            // referenced row, overwriting local FKs that are already set. Rows with no match keep
            // their local FK untouched because of the EXISTS filter.
            string query = string.Format(@"
				UPDATE {0}
				SET {1} = (SELECT {3}.LocalId FROM {3} WHERE {3}.GlobalId = {0}.{2})
				WHERE EXISTS (SELECT * FROM {3} WHERE {3}.GlobalId = {0}.{2})
				",
                    dep.ReferencingModelName, //0
                    dep.LocalForeignKeyName, //1
                    dep.GlobalForeignKeyName, //2
                    dep.ReferencedModelName //3
                );

            try {
                return conn.Execute(query);
            } catch (Exception ex) {
                Mvx.Error("Could not reconstruct relation by globalId. " + ex.ToString());
                Mvx.Error("   query: " + query);
            }
            return 0;
        }

		/// <summary>
		/// Couples the element's local FK to its global FK (in memory object).
		/// </summary>
		/// <param name="element">
		/// An element whose one or both local and global FKs hasn't/haven't still been set.
		/// </param>
		public static bool CoupleGlobalForeignKeysInMemory(IxnovikDatabase conn, IDualPrimaryKey element)
        {
            Type element_type = element.GetType();
            var deps = DependencySet.Instance.GetByReferencingModel(element_type);
            int updatedCount = 0;
            foreach (var dep in deps) {
                updatedCount += CoupleGlobalForeignKeysInMemory(conn, element, dep) ? 1 : 0;
            }
            return updatedCount > 0;
        }

        private static bool CoupleGlobalForeignKeysInMemory(IxnovikDatabase conn, IDualPrimaryKey element, Dependency d)
        {
            int localFkValue;
            // GetValue on a null property throws NullReferenceException, which is read as an unset
            // FK of 0.
            try { localFkValue = (int)d.LocalForeignKeyProperty.GetValue(element, null);
            } catch (NullReferenceException) { localFkValue = 0; }
            int globalFkValue;
            try { globalFkValue = (int)d.GlobalForeignKeyProperty.GetValue(element, null);
            } catch (NullReferenceException) { globalFkValue = 0; }
            if (localFkValue > 0 && globalFkValue < 1) {
                // When the referenced row has no GlobalId yet, 0 is written here, yet the method
                // still reports an update.
                globalFkValue = GetGlobalIdFromLocalId(conn, d.ReferencedModelType, localFkValue);
                d.GlobalForeignKeyProperty.SetValue(element, globalFkValue, null);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Couples the element's local and global FKs to its local FK (in SQLite).
		/// </summary>
		/// <param name="element">
		/// An element whose one or both local and global FKs hasn't/haven't still been set.
		/// </param>
		public static bool CoupleReferencesInMemory(IxnovikDatabase conn, IDualPrimaryKey element, Type element_type)
        {
            var deps = DependencySet.Instance.GetByReferencingModel(element_type);

            int updatedCount = 0;

            foreach (var d in deps) {
                bool updated = CoupleReferenceInMemory(conn, element, d);
                updatedCount += updated ? 1 : 0;
            }

            return updatedCount > 0;
        }

        private static bool CoupleReferenceInMemory(IxnovikDatabase conn, IDualPrimaryKey element, Dependency d)
        { 
            IDualPrimaryKey foreignElement = (IDualPrimaryKey) d.ForeignObjectProperty.GetValue(element, null);

            int updateCount = 0;
            int localFkValue = 0;
            int globalFkValue = 0;

            // First way: through the object.
            if (foreignElement != null) {
                // A loaded navigation object wins: both FKs are copied from it, overwriting
                // whatever FK values the element held, including copying zeros.
                localFkValue = foreignElement.LocalId;
                d.LocalForeignKeyProperty.SetValue(element, localFkValue, null);

                globalFkValue = foreignElement.GlobalId;
                d.GlobalForeignKeyProperty.SetValue(element, globalFkValue, null);

                ++updateCount;
            }
            else
            {
                try { localFkValue = (int)d.LocalForeignKeyProperty.GetValue(element, null);
                } catch (NullReferenceException) { localFkValue = 0; }
                try { globalFkValue = (int)d.GlobalForeignKeyProperty.GetValue(element, null);
                } catch (NullReferenceException) { globalFkValue = 0; }
            }

            // Second way
            if (localFkValue < 1 && globalFkValue > 0)
            {
                bool updated = CoupleReferencingLocalFk(conn, element, d, globalFkValue);
                updateCount += updated ? 1 : 0;
            }
            // Third way
            else if (localFkValue > 0 && globalFkValue < 1)
            {
                bool updated = CoupleReferencingGlobalFk(conn, element, d, localFkValue);
                updateCount += updated ? 1 : 0;
            }

            return updateCount > 0;
        }

        private static bool CoupleReferencingLocalFk(IxnovikDatabase conn, IDualPrimaryKey element, Dependency d, int global_fk_value)
        {
            //shadows the dependent model's local fk value from the referenced model's global fk value.
            int dep_localFkValue = GetLocalIdFromGlobalId(conn, d.ReferencedModelType, global_fk_value);

            // 0 means the referenced row is not stored locally yet, so the FK is left unset rather
            // than written as 0.
            if (dep_localFkValue > 0) {
                d.LocalForeignKeyProperty.SetValue(element, dep_localFkValue, null);
                return true;
            }
            return false;
        }


        private static int GetLocalIdFromGlobalId(IxnovikDatabase conn, Type foreign_element_type, int global_fk_value)
        {
            TableMapping foreignModel = conn.GetMapping(foreign_element_type);

            string getLocalIdQuery = String.Format("select LocalId from {0} where GlobalId = ? ", foreignModel.TableName);
            return conn.ExecuteScalar<int>(getLocalIdQuery, global_fk_value);
        }

        private static bool CoupleReferencingGlobalFk(IxnovikDatabase conn, IDualPrimaryKey element, Dependency d, int local_fk_value)
        {
            // Referenced model
            int modelId = GetGlobalIdFromLocalId(conn, d.ReferencedModelType, local_fk_value);

            if (modelId > 0)
            {
                d.GlobalForeignKeyProperty.SetValue(element, modelId, null);
                return true;
            }
            return false;
        }

        private static int GetGlobalIdFromLocalId(IxnovikDatabase conn, Type foreign_element_type, int local_fk_value)
        {
            TableMapping foreignModel = conn.GetMapping(foreign_element_type);

            string getGlobalIdQuery = String.Format("select GlobalId from {0} where LocalId = ? ", foreignModel.TableName);
            return conn.ExecuteScalar<int>(getGlobalIdQuery, local_fk_value);
        }

		static bool HasAttribute<T>(this PropertyInfo property) where T : Attribute
		{
			return property.GetCustomAttribute<T>() != null;
		}
	}
}
