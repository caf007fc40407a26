/*
 * Reads fields through FieldCache and writes them through EntityStore. It creates a field, changes
 * its type and name, and adds, replaces or removes per-principal rights on it; each change edits
 * the field's loaded data set and saves it back. It also runs two ID queries: fields with lookup
 * values under a parent, and fields with no rights rows.
 */
using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;

namespace SelraNia.Server.Logic
{
    public class FieldLogic
    {
        public Field GetField(long fieldID)
        {
            return FieldCache.GetField(fieldID);
        }

        public List<Field> GetFieldsByIDs(long[] fieldIDs)
        {
            return FieldCache.Cache.GetEntities(fieldIDs);
        }

        public List<Field> GetFields(EntityIDDataSet idDS)
        {
            // Each entity the cache returns is cast to Field.
            return FieldCache.Cache.GetEntities(idDS).ConvertAll(entity => (Field)entity);
        }

        public Field CreateField(CreateFieldStruct details)
        {
            FieldDataSet ds = new FieldDataSet();
            // The new field gets a fresh ID from EntityStore.NewID for the ABFields table, and the
            // returned Field wraps the same saved data set.
            ds.ABFields.AddABFieldsRow(EntityStore.NewID(ds.ABFields), 0, details.Name, (int)details.DataType);
            EntityStore.Save(ds);
            return new Field(ds);
        }

        /// <summary>
        /// Sets the field's details (FieldAPI passes the Open API's FieldDetails): its data type,
        /// and its name when a text is given.
        /// </summary>
        public Field SetFieldDetails(long fieldID, FieldDetails details)
        {
            Field field = GetField(fieldID);
            // The row is edited in place on the field's own data set, so the Field object returned
            // carries the change.
            FieldDataSet.ABFieldsRow row = ((FieldDataSet)field.Data).ABFields[0];
            row.DataType = (int)details.DataType;
            // A null TextValue keeps the old name, while an empty string still replaces it.
            if (details.TextValue != null)
            {
                row.Name = details.TextValue;
            }
            EntityStore.Save(field.Data);
            return field;
        }

        /// <summary>
        /// Gives each principal its access right on the field, in place of the one it had.
        /// </summary>
        public Field SetAccessRightMulti(long fieldID, long[] principalIDs, FieldAccessRightsEnum[] accessRights)
        {
            Field field = GetField(fieldID);
            FieldDataSet ds = (FieldDataSet)field.Data;
            // The two arrays are paired by index. If accessRights is shorter than principalIDs,
            // indexing throws before anything is saved.
            for (int i = 0; i < principalIDs.Length; i++)
            {
                // The lookup is by the pair (fieldID, principal). A principal listed twice first
                // gets a new row, then has that row updated, and ends with its last right.
                FieldDataSet.ABFieldRightsRow right = ds.ABFieldRights.FindByFieldIDPrincipalID(fieldID, principalIDs[i]);
                if (right == null)
                {
                    // A new rights row hangs under the field's single ABFields row.
                    ds.ABFieldRights.AddABFieldRightsRow(ds.ABFields[0], principalIDs[i], (int)accessRights[i]);
                }
                else
                {
                    right.AccessRight = (int)accessRights[i];
                }
            }
            EntityStore.Save(ds);
            return field;
        }

        public Field RemoveAccessRightMulti(long fieldID, long[] principalIDs)
        {
            Field field = GetField(fieldID);
            FieldDataSet ds = (FieldDataSet)field.Data;
            // Principals that have no rights row are skipped, so unknown IDs change nothing.
            foreach (long principalID in principalIDs)
            {
                FieldDataSet.ABFieldRightsRow right = ds.ABFieldRights.FindByFieldIDPrincipalID(fieldID, principalID);
                if (right != null)
                {
                    // Delete marks the row, and the Save after the loop writes all the removals in
                    // one call.
                    right.Delete();
                }
            }
            EntityStore.Save(ds);
            return field;
        }

        /// <summary>
        /// The fields that have lookup values under the given parent lookup value.
        /// </summary>
        public EntityIDDataSet GetLookupFieldsByLookupParent(long lookupParentID)
        {
            EntityIDDataSet ids = new EntityIDDataSet();
            // DISTINCT lists each field once, however many of its values share the parent. The
            // column is aliased EntityID to match the IDS table.
            EntityStore.Fill(ids.IDS, "SELECT DISTINCT FieldID AS EntityID FROM ABLookupValues WHERE ParentLookupID = @p0", lookupParentID);
            return ids;
        }

        /// <summary>
        /// The fields open to every principal: those that no access right restricts.
        /// </summary>
        public EntityIDDataSet GetPublicFields()
        {
            // A field with even one rights row, for any principal, is left out.
            return EntityReader.GetIDs(new FieldDataSet().ABFields, "FieldID NOT IN (SELECT FieldID FROM ABFieldRights)");
        }
    }
}
