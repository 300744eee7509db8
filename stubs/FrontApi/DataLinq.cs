// Stand-in for LINQ to SQL (System.Data.Linq): Mono's own throws NotImplementedException from
// CreateDatabase and DeleteDatabase. Rows are read whole from the mapped table and queried in
// memory; inserts and deletes wait for SubmitChanges.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        private readonly IDbConnection connection;
        private readonly List<object> pendingDeletes = new List<object>();
        private readonly List<object> pendingInserts = new List<object>();

        public DataContext(IDbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The mapping argument is dropped here; LINQ to SQL maps entities through the given
        /// MappingSource, while this stub reads the Table and Column attributes on each call.
        /// </summary>
        public DataContext(IDbConnection connection, MappingSource mapping) : this(connection)
        {
        }

        public Table<T> GetTable<T>() where T : class => new Table<T>(this);

        internal void InsertOnSubmit(object entity) => pendingInserts.Add(entity);

        internal void DeleteOnSubmit(object entity) => pendingDeletes.Add(entity);

        /// <summary>
        /// Deletes by the primary key, then inserts, in one transaction.
        /// </summary>
        public void SubmitChanges()
        {
            // Only queued deletes and inserts are written. Changed members of rows read through a
            // Table are never saved, unlike LINQ to SQL, which tracks loaded entities and sends
            // UPDATEs for them.
            UseConnection(() =>
            {
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var entity in pendingDeletes)
                    {
                        var key = Columns(entity.GetType()).Single(column => column.GetCustomAttribute<ColumnAttribute>().IsPrimaryKey);
                        Execute(transaction, $"DELETE FROM [{TableName(entity.GetType())}] WHERE [{key.Name}] = @p0", GetValue(key, entity));
                    }
                    foreach (var entity in pendingInserts)
                    {
                        var columns = Columns(entity.GetType());
                        var names = string.Join(", ", columns.Select(column => $"[{column.Name}]"));
                        var parameters = string.Join(", ", columns.Select((column, index) => "@p" + index));
                        Execute(transaction, $"INSERT INTO [{TableName(entity.GetType())}] ({names}) VALUES ({parameters})", columns.Select(column => GetValue(column, entity)).ToArray());
                    }
                    transaction.Commit();
                }
                pendingDeletes.Clear();
                pendingInserts.Clear();
                return 0;
            });
        }

        /// <summary>
        /// Makes an empty database file.
        /// </summary>
        public void CreateDatabase() => File.Create(((DbConnection)connection).DataSource).Dispose();

        public void DeleteDatabase() => File.Delete(((DbConnection)connection).DataSource);

        public void Dispose()
        {
            pendingDeletes.Clear();
            pendingInserts.Clear();
        }

        internal List<T> ReadAll<T>()
        {
            return UseConnection(() =>
            {
                var rows = new List<T>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"SELECT * FROM [{TableName(typeof(T))}]";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = Activator.CreateInstance<T>();
                            foreach (var column in Columns(typeof(T)))
                                SetValue(column, row, reader[column.Name]);
                            rows.Add(row);
                        }
                    }
                }
                return rows;
            });
        }

        private TResult UseConnection<TResult>(Func<TResult> work)
        {
            var wasClosed = connection.State != ConnectionState.Open;
            if (wasClosed)
                connection.Open();
            try
            {
                return work();
            }
            finally
            {
                if (wasClosed)
                    connection.Close();
            }
        }

        private void Execute(IDbTransaction transaction, string text, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = text;
                for (var index = 0; index < values.Length; index++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + index;
                    parameter.Value = values[index] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A TableAttribute with no Name gives a null table name here, so the SQL names "[]"; LINQ
        /// to SQL uses the class name then.
        /// </summary>
        private static string TableName(Type type) => type.GetCustomAttribute<TableAttribute>().Name;

        private static MemberInfo[] Columns(Type type) =>
            type.GetMembers().Where(member => member.IsDefined(typeof(ColumnAttribute))).ToArray();

        private static object GetValue(MemberInfo member, object entity) =>
            member is FieldInfo field ? field.GetValue(entity) : ((PropertyInfo)member).GetValue(entity);

        private static void SetValue(MemberInfo member, object entity, object value)
        {
            var type = member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (value is DBNull)
                value = null;
            else if (type == typeof(Guid) && !(value is Guid))
                value = value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            else
                value = Convert.ChangeType(value, type);
            if (member is FieldInfo target)
                target.SetValue(entity, value);
            else
                ((PropertyInfo)member).SetValue(entity, value);
        }
    }

    /// <summary>
    /// The rows of the mapped table, read anew each time the query runs.
    /// </summary>
    public sealed class Table<T> : IQueryable<T> where T : class
    {
        private readonly DataContext context;
        private readonly IQueryable<T> rows;

        internal Table(DataContext context)
        {
            this.context = context;
            rows = ReadRows().AsQueryable();
        }

        public Type ElementType => typeof(T);
        public Expression Expression => rows.Expression;
        public IQueryProvider Provider => rows.Provider;
        public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void InsertOnSubmit(T entity) => context.InsertOnSubmit(entity);
        public void DeleteOnSubmit(T entity) => context.DeleteOnSubmit(entity);

        private IEnumerable<T> ReadRows()
        {
            foreach (var row in context.ReadAll<T>())
                yield return row;
        }
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ColumnAttribute : Attribute
    {
        /// <summary>
        /// Unlike LINQ to SQL's ColumnAttribute, this one has no Name, so each column is named as
        /// its member, and CanBeNull is never read.
        /// </summary>
        public bool IsPrimaryKey { get; set; }
        public bool CanBeNull { get; set; }
    }

    /// <summary>
    /// The mapping comes from the attributes alone.
    /// </summary>
    public abstract class MappingSource
    {
    }
}
