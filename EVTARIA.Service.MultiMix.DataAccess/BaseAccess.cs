/*
 * Maps each row of a DataTable onto a new instance of T by matching public property names to
 * column names, and skips cells that hold DBNull.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace EVTARIA.Service.MultiMix.DataAccess
{
    public class BaseAccess
    {
        protected List<T> DataTableMapToList<T>(DataTable dt)
        {
            List<T> result = new List<T>();
            // A null or empty table gives an empty list, never null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return result;
            }
            List<string> cols = new List<string>();
            for (int i= 0; i<dt.Rows[0].Table.Columns.Count; i++)
            {
                cols.Add(dt.Rows[0].Table.Columns[i].ColumnName);
            }

            foreach (DataRow rowItem in dt.Rows)
            {
                // T needs a public parameterless constructor for Activator.CreateInstance<T>.
                T t = Activator.CreateInstance<T>();
                foreach (PropertyInfo property in t.GetType().GetProperties())
                {
                    // Columns with no property of the same name, and properties with no matching
                    // column, are ignored. The cell value is assigned unconverted, so its type
                    // must be assignable to the property type or SetValue throws.
                    if (cols.Contains(property.Name) && !object.Equals(rowItem[property.Name],DBNull.Value))
                  {
                       property.SetValue(t, rowItem[property.Name], null);
                 }
               }
               result.Add(t);
            }

           return result;
          }
    }
}
