// Stands in for SQLite-Net Extensions' read operations (SQLiteNetExtensions.Extensions), which no
// package registry here serves: loads the rows named by the relationship attributes through
// sqlite-net, one level deep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>The row with this primary key and its related rows; throws when there is no such row.</summary>
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk) where T : new()
        {
            var element = conn.Get<T>(pk);
            conn.GetChildren(element);
            return element;
        }

        /// <summary>Loads every relationship property of the element.</summary>
        public static void GetChildren<T>(this SQLiteConnection conn, T element)
        {
            foreach (var property in element.GetType().GetRuntimeProperties())
            {
                if (property.GetCustomAttribute<RelationshipAttribute>(true) != null)
                    conn.GetChild(element, property);
            }
        }

        public static void GetChild<T>(this SQLiteConnection conn, T element, string relationshipProperty)
        {
            var property = element.GetType().GetRuntimeProperty(relationshipProperty)
                ?? throw new ArgumentException("No property " + relationshipProperty + " in " + element.GetType().Name);
            conn.GetChild(element, property);
        }

        /// <summary>
        /// Sets the relationship property from the database: a foreign key of the element gives the
        /// row it points at (null when it is unset or no row has it); otherwise the rows whose
        /// foreign key holds the element's primary key.
        /// </summary>
        public static void GetChild<T>(this SQLiteConnection conn, T element, PropertyInfo relationshipProperty)
        {
            var type = element.GetType();
            var relationship = relationshipProperty.GetCustomAttribute<RelationshipAttribute>(true)
                ?? throw new ArgumentException(relationshipProperty.Name + " is not a relationship property");
            var isMany = relationship is OneToManyAttribute;
            var otherType = isMany ? ItemType(relationshipProperty.PropertyType) : relationshipProperty.PropertyType;
            var otherMapping = conn.GetMapping(otherType);

            var ownKey = relationship is OneToManyAttribute ? null : ForeignKeyIn(type, relationship.ForeignKey, otherType);
            if (ownKey != null)
            {
                var key = ownKey.GetValue(element);
                var found = key == null || Convert.ToInt64(key) == 0 ? null : conn.Find(key, otherMapping);
                relationshipProperty.SetValue(element, found);
                return;
            }

            var inverseKey = ForeignKeyIn(otherType, relationship.ForeignKey, type)
                ?? throw new InvalidOperationException("No foreign key for " + type.Name + "." + relationshipProperty.Name);
            var pk = conn.GetMapping(type).PK.GetValue(element);
            var column = otherMapping.FindColumnWithPropertyName(inverseKey.Name).Name;
            var rows = conn.Query(otherMapping, string.Format("select * from \"{0}\" where \"{1}\" = ?", otherMapping.TableName, column), pk);

            if (!isMany)
                relationshipProperty.SetValue(element, rows.FirstOrDefault());
            else if (relationshipProperty.PropertyType.IsArray)
            {
                var array = Array.CreateInstance(otherType, rows.Count);
                for (var i = 0; i < rows.Count; i++) array.SetValue(rows[i], i);
                relationshipProperty.SetValue(element, array);
            }
            else
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(otherType));
                foreach (var row in rows) list.Add(row);
                relationshipProperty.SetValue(element, list);
            }
        }

        static Type ItemType(Type collectionType)
        {
            return collectionType.IsArray ? collectionType.GetElementType() : collectionType.GetGenericArguments()[0];
        }

        /// <summary>The property of type named name, or else the one marked [ForeignKey(typeof(target))]; null if none.</summary>
        static PropertyInfo ForeignKeyIn(Type type, string name, Type target)
        {
            if (name != null)
                return type.GetRuntimeProperty(name);
            return type.GetRuntimeProperties().FirstOrDefault(p =>
                p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);
        }
    }
}
