using System;
using System.Configuration;
using System.Data;
using Mono.Data.Sqlite;
using SelraNia.Server.Common.StaticFields;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// The database connection of the current request (thread) and its transaction. Open/Close and
    /// BeginTransaction/Commit nest: only the outermost call opens, closes or commits.
    /// </summary>
    public class ConnectionContext : IDisposable
    {
        [ThreadStatic]
        private static ConnectionContext current;

        private static readonly string connectionString = ConfigurationManager.ConnectionStrings["SelraNia"].ConnectionString;

        private SqliteConnection connection;
        private SqliteTransaction transaction;
        private int openCount;
        private int transactionCount;

        public static ConnectionContext Current
        {
            get
            {
                if (current == null)
                {
                    current = new ConnectionContext();
                }
                return current;
            }
        }

        public bool InTransaction
        {
            get { return transaction != null; }
        }

        public void Open()
        {
            if (openCount == 0)
            {
                SqliteConnection opened = new SqliteConnection(connectionString);
                opened.Open();
                connection = opened;
            }
            openCount++;
        }

        public void BeginTransaction()
        {
            BeginTransaction(null);
        }

        public void BeginTransaction(string name)
        {
            if (transactionCount++ == 0)
            {
                transaction = connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            if (transaction != null && --transactionCount == 0)
            {
                transaction.Commit();
                transaction = null;
            }
        }

        /// <summary>
        /// The caches may hold what was undone: they are emptied.
        /// </summary>
        public void Rollback()
        {
            if (transaction != null)
            {
                StaticFields.Reset();
                transaction.Rollback();
                transaction = null;
                transactionCount = 0;
            }
        }

        public void Close()
        {
            if (openCount > 0 && --openCount == 0)
            {
                Rollback();
                connection.Dispose();
                connection = null;
                current = null;
            }
        }

        /// <summary>
        /// Callers pair Open with Close; disposing leaves a connection that is still open to its
        /// outer users.
        /// </summary>
        public void Dispose()
        {
            if (openCount == 0)
            {
                current = null;
            }
        }

        /// <summary>
        /// A command on this connection, in its transaction, with the values as parameters @p0, @p1, ...
        /// </summary>
        public SqliteCommand CreateCommand(string sql, params object[] values)
        {
            SqliteCommand command = new SqliteCommand(sql, connection, transaction);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            return command;
        }
    }
}
