// Stand-in for the phone's LINQ to SQL (System.Data.Linq DataContext and Table<T>, System.Data.Linq.Mapping): the
// database is the isolated-store file named by "Data Source=isostore:/<file>", holding the [Column] values of each
// table's rows as JSON. The constructor fills the context's Table<T> fields and reads the rows; queries run over the
// rows in memory; SubmitChanges applies the pending inserts and deletes and writes every row back to the file.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;

namespace System.Data.Linq
{
    /// <summary>
    /// Rows are loaded once, in the constructor, and every query runs over that list, so this
    /// context sees nothing another context writes until a new one is made. The phone's queries go
    /// to the database each time.
    /// </summary>
    public class DataContext : IDisposable
    {
        private readonly string _file;
        private readonly List<ITable> _tables = new List<ITable>();

        public DataContext(string fileOrConnection)
        {
            // Only the isostore: form is read here; the phone's LINQ to SQL can also open
            // read-only databases under appdata:.
            _file = fileOrConnection.Substring(fileOrConnection.IndexOf("isostore:", StringComparison.Ordinal) + 9).TrimStart('/');
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    ITable table = (ITable)Activator.CreateInstance(field.FieldType, true);
                    field.SetValue(this, table);
                    _tables.Add(table);
                }
            }
            Read();
        }

        public bool DatabaseExists()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(_file);
            }
        }

        public void CreateDatabase()
        {
            Write();
        }

        public void DeleteDatabase()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.DeleteFile(_file);
            }
            foreach (ITable table in _tables)
                table.Clear();
        }

        public void SubmitChanges()
        {
            foreach (ITable table in _tables)
                table.ApplyChanges();
            Write();
        }

        public void Dispose()
        {
        }

        private void Read()
        {
            if (!DatabaseExists())
                return;
            Dictionary<string, List<Dictionary<string, JsonElement>>> data;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(_file, FileMode.Open))
            {
                data = JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, JsonElement>>>>(stream);
            }
            foreach (ITable table in _tables)
            {
                List<Dictionary<string, JsonElement>> rows;
                if (data.TryGetValue(table.Name, out rows))
                    table.Read(rows);
            }
        }

        private void Write()
        {
            // Each table is keyed by its entity's type name, so TableAttribute.Name, which the
            // real mapping uses as the table's name, is ignored.
            Dictionary<string, List<Dictionary<string, object>>> data = _tables.ToDictionary(t => t.Name, t => t.Write());
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(_file, FileMode.Create))
            {
                JsonSerializer.Serialize(stream, data);
            }
        }
    }

    internal interface ITable
    {
        string Name { get; }

        void Clear();

        void ApplyChanges();

        void Read(List<Dictionary<string, JsonElement>> rows);

        List<Dictionary<string, object>> Write();
    }

    public sealed class Table<TEntity> : IQueryable<TEntity>, ITable where TEntity : class
    {
        private static readonly MemberInfo[] _columns = typeof(TEntity).GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.IsDefined(typeof(ColumnAttribute), true)).ToArray();
        private readonly List<TEntity> _rows = new List<TEntity>();
        private readonly List<TEntity> _inserts = new List<TEntity>();
        private readonly List<TEntity> _deletes = new List<TEntity>();

        private Table()
        {
        }

        public void InsertOnSubmit(TEntity entity)
        {
            _inserts.Add(entity);
        }

        public void DeleteOnSubmit(TEntity entity)
        {
            // No check is made that the entity is in the table. LINQ to SQL throws for an entity
            // it does not track.
            _deletes.Add(entity);
        }

        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity
        {
            _deletes.AddRange(entities.Cast<TEntity>().ToList());
        }

        public Type ElementType
        {
            get { return typeof(TEntity); }
        }

        public Expression Expression
        {
            get { return _rows.AsQueryable().Expression; }
        }

        public IQueryProvider Provider
        {
            get { return _rows.AsQueryable().Provider; }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        string ITable.Name
        {
            get { return typeof(TEntity).Name; }
        }

        void ITable.Clear()
        {
            _rows.Clear();
            _inserts.Clear();
            _deletes.Clear();
        }

        void ITable.ApplyChanges()
        {
            // No key is checked, so two rows with one primary key are both kept. A real database
            // rejects the second one at submit.
            _rows.AddRange(_inserts);
            _rows.RemoveAll(r => _deletes.Contains(r));
            _inserts.Clear();
            _deletes.Clear();
        }

        void ITable.Read(List<Dictionary<string, JsonElement>> rows)
        {
            foreach (Dictionary<string, JsonElement> values in rows)
            {
                TEntity row = (TEntity)Activator.CreateInstance(typeof(TEntity), true);
                foreach (MemberInfo column in _columns)
                {
                    JsonElement value;
                    if (values.TryGetValue(column.Name, out value))
                        SetColumn(row, column, value.Deserialize(ColumnType(column)));
                }
                _rows.Add(row);
            }
        }

        List<Dictionary<string, object>> ITable.Write()
        {
            return _rows.Select(row => _columns.ToDictionary(c => c.Name, c => GetColumn(row, c))).ToList();
        }

        private static Type ColumnType(MemberInfo column)
        {
            return column is PropertyInfo ? ((PropertyInfo)column).PropertyType : ((FieldInfo)column).FieldType;
        }

        private static object GetColumn(TEntity row, MemberInfo column)
        {
            return column is PropertyInfo ? ((PropertyInfo)column).GetValue(row) : ((FieldInfo)column).GetValue(row);
        }

        private static void SetColumn(TEntity row, MemberInfo column, object value)
        {
            if (column is PropertyInfo)
                ((PropertyInfo)column).SetValue(row, value);
            else
                ((FieldInfo)column).SetValue(row, value);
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

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
    }
}
