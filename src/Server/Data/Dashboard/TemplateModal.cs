/*
 * Serves an account's templates: listing, reading, marking favourites, saving and activating them.
 * Reads go through TemplateCache and check the account's rights with HasRights. Writes check the
 * edit right through LoadForEdit, save through EntityStore, then evict the template from the cache
 * so the next read reloads it. SaveTemplate saves client field rows first, then renumbers the
 * client IDs to the stored ones, then replaces the template's child rows, all inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Shared.Web.Common.Converters;
using SelraNia.Shared.Web.Common.Entities.Templates;

namespace SelraNia.Server.Data.Dashboard
{
    public class TemplateModal
    {
        /// <summary>
        /// The shared instance that the static LoadForEdit uses to call GetTemplate.
        /// </summary>
        public static readonly TemplateModal Modal = new TemplateModal();

        /// <summary>
        /// The templates on which the account has all the rights of the mask.
        /// </summary>
        internal static List<Template> TemplatesWithRights(long accountID, int rights)
        {
            // Constraints are off so that rights rows can be filled without the template rows they
            // relate to.
            TemplateDataSet ds = new TemplateDataSet { EnforceConstraints = false };
            // A row matches only when every bit of the mask is set. For example, stored rights 5
            // with mask 4 give 4, which matches, while mask 6 also gives 4, which does not.
            EntityStore.Fill(ds.ABTemplateRights, EntityStore.Select(ds.ABTemplateRights, "PrincipalID = @p0 AND (Rights & @p1) = @p1"), Doc.Account(accountID), rights);
            // Templates that no longer load are dropped from the list.
            return TemplateCache.Cache.GetEntities(TemplateIDs(ds.ABTemplateRights));
        }

        internal static TemplateDataSet Favorites(long accountID)
        {
            TemplateDataSet ds = new TemplateDataSet();
            EntityStore.Fill(ds.ABTemplateFavorites, EntityStore.Select(ds.ABTemplateFavorites, "PrincipalID = @p0"), Doc.Account(accountID));
            return ds;
        }

        internal static List<long> TemplateIDs(DataTable table)
        {
            // Select() with no filter skips deleted rows. The TemplateID column must hold long
            // values for the cast to work.
            return table.Select().Select(row => (long)row["TemplateID"]).ToList();
        }

        public void SetIsFavorite(long accountID, long templateID, bool isFavorite)
        {
            TemplateDataSet ds = Favorites(accountID);
            TemplateDataSet.ABTemplateFavoritesRow row = ds.ABTemplateFavorites.FindByPrincipalIDTemplateID(Doc.Account(accountID), templateID);
            // A row is added or deleted only when the requested state differs from the stored one;
            // otherwise the save has nothing to write.
            if (row == null && isFavorite)
            {
                ds.ABTemplateFavorites.AddABTemplateFavoritesRow(Doc.Account(accountID), templateID);
            }
            else if (row != null && !isFavorite)
            {
                row.Delete();
            }
            EntityStore.Save(ds);
        }

        /// <summary>
        /// Null when there is none or the account may not view it (edit it, forEdit).
        /// </summary>
        public FullTemplate GetTemplate(long accountID, long templateID, bool forEdit)
        {
            Template template = TemplateCache.GetTemplate(templateID);
            // The same call serves viewing and editing, and only the right it asks for changes.
            if (template == null || !template.HasRights(Doc.Account(accountID), (int)(forEdit ? TemplateAccessRightsEnum.Edit : TemplateAccessRightsEnum.View)))
            {
                return null;
            }
            // A relation with a null IsInfluencing counts as not influencing, and a null default
            // value stays null.
            return new FullTemplate
            {
                TemplateID = templateID,
                FieldRelations = template.Data.ABTemplateFieldRelations.Cast<TemplateDataSet.ABTemplateFieldRelationsRow>().Select(row =>
                    new FieldsRelation { FieldID = row.FieldID, RelatedFieldID = row.RelatedFieldID, IsInfluencing = !row.IsIsInfluencingNull() && row.IsInfluencing }).ToList(),
                FieldDefaults = template.Data.ABTemplateDefaults.Cast<TemplateDataSet.ABTemplateDefaultsRow>().Select(row =>
                    new FieldDefault { FieldID = row.FieldID, LookupID = row.LookupID, Value = row.IsValueNull() ? null : row.Value }).ToList()
            };
        }

        /// <summary>
        /// The stored template, for the account to change: it must have the edit right.
        /// </summary>
        internal static TemplateDataSet LoadForEdit(long accountID, long templateID)
        {
            // Reads through the cache only to check the edit right. The template is then loaded
            // fresh from the store, so changes to it do not touch the cached entity.
            if (Modal.GetTemplate(accountID, templateID, true) == null)
            {
                throw new LogicException(string.Format("Template {0} does not exist or may not be edited.", templateID), ServerErrorCodes.GeneralError);
            }
            return EntityStore.Load<TemplateDataSet>(templateID);
        }

        /// <summary>
        /// The templates that the account may view (edit, forEdit), only its favourites when asked,
        /// with their fields' relations and defaults.
        /// </summary>
        public TemplatesFields GetTemplates(long accountID, bool forEdit, bool onlyFavorites)
        {
            // Favourites are read once, not once per template.
            List<long> favorites = TemplateIDs(Favorites(accountID).ABTemplateFavorites);
            TemplatesFields templates = new TemplatesFields();
            foreach (Template template in TemplatesWithRights(accountID, (int)(forEdit ? TemplateAccessRightsEnum.Edit : TemplateAccessRightsEnum.View)))
            {
                if (!onlyFavorites || favorites.Contains(template.EntityID))
                {
                    // Each template goes through GetTemplate, which checks the account's rights
                    // again before building it.
                    templates.Templates.Add(GetTemplate(accountID, template.EntityID, forEdit));
                }
            }
            return templates;
        }

        /// <summary>
        /// Saves the template and its fields; returns them as saved.
        /// </summary>
        public CTemplateDataset SaveTemplate(long accountID, CTemplateDataset ds)
        {
            long account = Doc.Account(accountID);
            ConnectionContext conn = ConnectionContext.Current;
            conn.Open();
            try
            {
                // Field saves, template saves and the rights row all commit together, or not at
                // all when something throws before Commit.
                conn.BeginTransaction();
                foreach (CTemplateDataset.FieldsRow field in ds.Fields)
                {
                    // A client row with ID 0 or below becomes a new field with a stored ID. A
                    // positive ID updates the stored field with that ID.
                    FieldDataSet fieldData = Merge<FieldDataSet>(field);
                    EntityStore.Save(fieldData);
                    // Evicts the field so FieldCache reloads the saved version.
                    FieldCache.Cache.Remove(fieldData.ABFields[0].FieldID);
                    // Must run before the template's tables are copied, so that their FieldID and
                    // RelatedFieldID values point at stored fields. For example, client field -1
                    // saved as 57 turns every -1 in those columns into 57.
                    Renumber(ds, field.FieldID, fieldData.ABFields[0].FieldID);
                }

                TemplateDataSet data = Merge<TemplateDataSet>(ds.Templates[0]);
                TemplateDataSet.ABTemplatesRow template = data.ABTemplates[0];
                // Merge leaves a row in the Added state only when it created the template.
                bool isNew = template.RowState == DataRowState.Added;
                if (!isNew)
                {
                    // Called only for its check. It throws when the account lacks the edit right,
                    // before any template row is saved.
                    LoadForEdit(account, template.TemplateID);
                }
                // Every client table that has a matching "AB" table, such as TemplateDefaults and
                // ABTemplateDefaults, replaces that table's rows entirely: the stored rows are
                // deleted and the client rows are copied in under this TemplateID. ABTemplates is
                // skipped because Merge has already filled it.
                foreach (DataTable table in ds.Tables)
                {
                    DataTable target = data.Tables["AB" + table.TableName];
                    if (target != null && target != data.ABTemplates)
                    {
                        foreach (DataRow row in target.Select())
                        {
                            row.Delete();
                        }
                        foreach (DataRow row in table.Rows)
                        {
                            DataRow copy = target.NewRow();
                            CopyRow(row, copy);
                            copy["TemplateID"] = template.TemplateID;
                            target.Rows.Add(copy);
                        }
                    }
                }
                // The creator of a new template gets View and Edit unless the client rows already
                // gave the account a rights row.
                if (isNew && data.ABTemplateRights.FindByTemplateIDPrincipalID(template.TemplateID, account) == null)
                {
                    data.ABTemplateRights.AddABTemplateRightsRow(template, account, (int)TemplateAccessRightsEnum.View | (int)TemplateAccessRightsEnum.Edit);
                }
                EntityStore.Save(data);
                conn.Commit();
                // Evicts the template only after the commit, so a failed save leaves the cache as
                // it was.
                TemplateCache.Cache.Remove(template.TemplateID);
                // Returns the template as the store now holds it, read back with the view right.
                return FullTemplateTOTemplateDatasetConverter.ToTemplateDataset(GetTemplate(account, template.TemplateID, false), account);
            }
            finally
            {
                // Runs on success and on every exception.
                conn.Close();
            }
        }

        /// <summary>
        /// The stored entity of the client row's ID, or a new one, with the client row's values.
        /// </summary>
        private static TDataSet Merge<TDataSet>(DataRow source) where TDataSet : DataSet, new()
        {
            // The first column is taken as the ID. An ID of 0 or below, or one the store does not
            // hold, such as 42 when 42 was never saved, yields a new row with a fresh ID.
            long id = (long)source[0];
            TDataSet data = id > 0 ? EntityStore.Load<TDataSet>(id) : null;
            if (data == null)
            {
                data = new TDataSet();
                DataRow row = data.Tables[0].NewRow();
                // CopyRow never writes column 0, so this new ID survives the copy below.
                row[0] = EntityStore.NewID(data.Tables[0]);
                data.Tables[0].Rows.Add(row);
            }
            CopyRow(source, data.Tables[0].Rows[0]);
            return data;
        }

        /// <summary>
        /// The values that the client row gives, column by column by name, but for the target's
        /// first column (its ID or its parent's) and the timestamp, which stay the server's.
        /// </summary>
        internal static void CopyRow(DataRow source, DataRow target)
        {
            foreach (DataColumn column in source.Table.Columns)
            {
                // The copy skips the timestamp, columns the target lacks (IndexOf -1), the
                // target's first column (IndexOf 0) and null source values. A client value
                // therefore can never clear a stored value to null.
                if (column.ColumnName != EntityStore.TIMESTAMP && target.Table.Columns.IndexOf(column.ColumnName) > 0 && !source.IsNull(column))
                {
                    target[column.ColumnName] = source[column];
                }
            }
        }

        /// <summary>
        /// Points the client's rows from the field's client ID to its stored ID.
        /// </summary>
        private static void Renumber(CTemplateDataset ds, long clientID, long fieldID)
        {
            foreach (DataTable table in ds.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    foreach (string column in new[] { "FieldID", "RelatedFieldID" })
                    {
                        // Equals on the boxed value matches only an Int64 with the same value, so
                        // DBNull and values of other types are left unchanged.
                        if (table.Columns.Contains(column) && row[column].Equals(clientID))
                        {
                            row[column] = fieldID;
                        }
                    }
                }
            }
        }

        public void SetActive(long accountID, long templateID, bool active)
        {
            // Throws when the template is missing or the account lacks the edit right.
            TemplateDataSet data = LoadForEdit(accountID, templateID);
            data.ABTemplates[0].IsActive = active;
            EntityStore.Save(data);
            TemplateCache.Cache.Remove(templateID);
        }
    }

    /// <summary>
    /// The templates of a user with their fields.
    /// </summary>
    public class TemplatesFields
    {
        public List<FullTemplate> Templates = new List<FullTemplate>();

        /// <summary>
        /// The template's relation of the field to another, an influencing one first; null when there is none.
        /// </summary>
        public FieldsRelation GetFieldsRelation(long templateID, long fieldID)
        {
            FullTemplate template = Templates.Find(t => t.TemplateID == templateID);
            // Sorting by IsInfluencing descending puts true values first and keeps the stored
            // order among equal values. For example, relations A (false) and B (true) of the field
            // return B.
            return template == null ? null : template.FieldRelations.Where(relation => relation.FieldID == fieldID).OrderByDescending(relation => relation.IsInfluencing).FirstOrDefault();
        }
    }
}
