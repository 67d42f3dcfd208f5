using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace kernel
{
    /// <summary>
    /// Maps the rows of the first table of a DataSet to objects: a column fills the property of the same name,
    /// compared without case and underscores (project_id fills ProjectId).
    /// </summary>
    public class Mapper<T> where T : new()
    {
        public List<T> MapList(DataSet dataSet)
        {
            // Returns an empty list when there is no DataSet or it has no table. Only the first
            // table is read.
            var result = new List<T>();
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return result;
            }
            var table = dataSet.Tables[0];
            var properties = new Dictionary<DataColumn, PropertyInfo>();
            foreach (DataColumn column in table.Columns)
            {
                // Property lookup ignores case once underscores are removed, so project_id matches
                // ProjectId. Columns with no writable property are ignored. The matching is done
                // once per call, not once per row.
                var name = column.ColumnName.Replace("_", string.Empty);
                var property = typeof(T).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    properties[column] = property;
                }
            }
            foreach (DataRow row in table.Rows)
            {
                var item = new T();
                foreach (var pair in properties)
                {
                    var value = row[pair.Key];
                    // A database null leaves the property at its default.
                    if (value == DBNull.Value)
                    {
                        continue;
                    }
                    // Nullable types are unwrapped first. Enums are built from the raw number and
                    // other types are converted, for example a long 5 into an int property.
                    var type = Nullable.GetUnderlyingType(pair.Value.PropertyType) ?? pair.Value.PropertyType;
                    pair.Value.SetValue(item, type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
                }
                result.Add(item);
            }
            return result;
        }
    }
}
