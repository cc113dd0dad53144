/*
 * Maps each DataTable row to a new T by matching column names to writable public properties. It
 * converts each value with Convert.ChangeType. Properties with no matching column keep their
 * default values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// DataTable 转实体列表：列名与属性名相同的列写入属性（跳过 DBNull 和没有对应属性的列）
    /// </summary>
    public class ConvertHelper<T> where T : new()
    {
        public List<T> ConvertToList(DataTable dt)
        {
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T t = new T();
                foreach (DataColumn column in dt.Columns)
                {
                    // The name match is case-sensitive, so a column named qty does not fill a
                    // property named Qty.
                    PropertyInfo pi = typeof(T).GetProperty(column.ColumnName);
                    if (pi != null && pi.CanWrite && row[column] != DBNull.Value)
                    {
                        // The value is converted to the property type; for example a decimal 25.5
                        // in a string property becomes "25.5".
                        pi.SetValue(t, System.Convert.ChangeType(row[column], pi.PropertyType), null);
                    }
                }
                list.Add(t);
            }
            return list;
        }
    }
}
