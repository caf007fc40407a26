using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// What saved searches and saved reports share: rights, favourites and the lists of them.
    /// </summary>
    /// <remarks>
    /// The entity is the first table's row: its ID first, then its Timestamp, Name, OwnerID and
    /// IsPublic. Its rights table holds (ID, PrincipalID, Right): DocRightsEnum.View for a regular
    /// user, who may use it, DocRightsEnum.Administrator for one who may change it too; a public one
    /// every user may use. Its favourites table holds (PrincipalID, ID).
    /// </remarks>
    internal class SavedEntities<TDataSet> where TDataSet : DataSet, new()
    {
        private readonly string kind;
        private readonly string rights;
        private readonly string favorites;

        public SavedEntities(string kind, string rights, string favorites)
        {
            this.kind = kind;
            this.rights = rights;
            this.favorites = favorites;
        }

        /// <summary>
        /// A new entity's row, with its ID.
        /// </summary>
        public TDataSet New()
        {
            TDataSet data = new TDataSet();
            DataTable main = data.Tables[0];
            DataRow row = main.NewRow();
            row[0] = EntityStore.NewID(main);
            main.Rows.Add(row);
            return data;
        }

        /// <summary>
        /// The client's rights on the new entity, and the account its owner and administrator, with
        /// the entity among its favourites when asked.
        /// </summary>
        public void Own(TDataSet data, DataTable clientRights, long account, bool addToFavorites)
        {
            foreach (DataRow right in clientRights.Rows)
            {
                SetRight(data, (long)right["PrincipalID"], (DocRightsEnum)(int)right["Right"]);
            }
            DataRow row = data.Tables[0].Rows[0];
            row["OwnerID"] = account;
            SetRight(data, account, DocRightsEnum.Administrator);
            if (addToFavorites)
            {
                data.Tables[favorites].Rows.Add(account, row[0]);
            }
        }

        /// <summary>
        /// The stored entity, when the session's account may use it (change it, with change).
        /// </summary>
        public TDataSet Load(long id, bool change)
        {
            TDataSet data = EntityStore.Load<TDataSet>(id);
            if (data == null || !Allowed(data, Doc.Account(0), change))
            {
                throw new LogicException(string.Format("{0} {1} does not exist or may not be {2}.", kind, id, change ? "changed" : "used"), ServerErrorCodes.GeneralError);
            }
            return data;
        }

        /// <summary>
        /// The stored entities of the IDs that the account may use.
        /// </summary>
        public IEnumerable<TDataSet> Usable(long account, IEnumerable<long> ids)
        {
            return ids.Select(EntityStore.Load<TDataSet>).Where(data => data != null && Allowed(data, account, false));
        }

        public bool Allowed(TDataSet data, long account, bool change)
        {
            DataRow row = data.Tables[0].Rows[0];
            DataRow right = data.Tables[rights].Rows.Find(new object[] { row[0], account });
            return change ? right != null && (int)right["Right"] == (int)DocRightsEnum.Administrator : right != null || row["IsPublic"] as bool? == true;
        }

        public void SetRight(TDataSet data, long principalID, DocRightsEnum right)
        {
            DataTable table = data.Tables[rights];
            object id = data.Tables[0].Rows[0][0];
            (table.Rows.Find(new object[] { id, principalID }) ?? table.Rows.Add(id, principalID, (int)right))["Right"] = (int)right;
        }

        /// <summary>
        /// The regular users may use the entity, the administrators change it too; they replace its users.
        /// </summary>
        public void SetRights(TDataSet data, long[] regularUsers, long[] adminUsers)
        {
            Array.ForEach(data.Tables[rights].Select(), right => right.Delete());
            Array.ForEach(regularUsers ?? new long[0], user => SetRight(data, user, DocRightsEnum.View));
            Array.ForEach(adminUsers ?? new long[0], user => SetRight(data, user, DocRightsEnum.Administrator));
        }

        public void Delete(long[] ids)
        {
            foreach (long id in ids)
            {
                TDataSet data = Load(id, true);
                data.Tables[0].Rows[0].Delete();
                EntityStore.Save(data);
            }
        }

        public bool IsFavorite(TDataSet data, long account)
        {
            return data.Tables[favorites].Rows.Find(new object[] { account, data.Tables[0].Rows[0][0] }) != null;
        }

        public void SetFavorites(long accountID, long[] ids, bool favorite)
        {
            long account = Doc.Account(accountID);
            TDataSet ds = new TDataSet { EnforceConstraints = false };
            DataTable table = ds.Tables[favorites];
            foreach (long id in ids)
            {
                EntityStore.Fill(table, EntityStore.Select(table, "PrincipalID = @p0 AND " + table.Columns[1].ColumnName + " = @p1"), account, id);
                if (favorite && table.Rows.Find(new object[] { account, id }) == null)
                {
                    Load(id, false);
                    table.Rows.Add(account, id);
                }
            }
            if (!favorite)
            {
                Array.ForEach(table.Select(), row => row.Delete());
            }
            EntityStore.Save(ds);
        }

        /// <summary>
        /// The names of those the account may use: all, or its favourites.
        /// </summary>
        public EntityNameDataSet Names(long accountID, bool favoritesOnly)
        {
            long account = Doc.Account(accountID);
            DataTable main = new TDataSet().Tables[0];
            EntityIDDataSet ids = favoritesOnly
                ? EntityReader.GetIDs(main, string.Format("{0} IN (SELECT {0} FROM {1} WHERE PrincipalID = @p0)", main.Columns[0].ColumnName, favorites), account)
                : EntityReader.GetIDs(main, "1 = 1");
            EntityNameDataSet names = new EntityNameDataSet();
            foreach (TDataSet data in Usable(account, ids.IDS.Cast<EntityIDDataSet.IDSRow>().Select(row => row.EntityID)))
            {
                DataRow row = data.Tables[0].Rows[0];
                names.List.AddListRow((long)row[0], row["Name"] as string, (int)row[EntityStore.TIMESTAMP]);
            }
            return names;
        }
    }
}
