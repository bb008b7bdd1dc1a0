/*
 * Maps each DataTable row to a new T by copying every column into the public property with exactly
 * the same, case-sensitive name. Columns without such a property, and DBNull cells, are skipped,
 * leaving the property at its default. T needs a public parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Cydera.Lab.Misc
{
    /// <summary>
	/// DataTable数据集转化为集合扩展方法
	/// </summary>
	public static class DataTableExtension
    {
        public static List<T> ToList<T>(this DataTable dt)
        {
            List<T> modelList = new List<T>();

            List<PropertyInfo> properties = new List<PropertyInfo>(typeof(T).GetProperties());

            foreach (DataRow dr in dt.Rows)
            {
                T model = Activator.CreateInstance<T>();

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    PropertyInfo pi = properties.Find(p => p.Name == dt.Columns[i].ColumnName);

                    if (pi != null && Convert.IsDBNull(dr[i]) == false)
                    {
                        // SetValue throws ArgumentException when the cell's type cannot be
                        // assigned to the property, for example an int column going into a string
                        // property.
                        pi.SetValue(model, dr[i], null);
                    }
                }

                modelList.Add(model);
            }

            return modelList;
        }
    }
}
