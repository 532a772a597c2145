/*
 * Stores partner records in the EntPartner table through caller-built insert SQL, and reads back
 * the PartnerJson column of every row as strings.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using EVTARIA.Service.MultiMix.Model;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;

namespace EVTARIA.Service.MultiMix.DataAccess
{
    /// <summary>
    /// 企业往来单位表crud类
    /// </summary>
    public class EntPartnerAccess : BaseAccess
    {
        /// <summary>
        ///新增一条数据
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool Insert(string sql)
        {
            // The SQL text is run unchanged; the result is true when at least one row was
            // inserted.
            int row = SqliteHelper.ExecuteNonQuery(sql);
            return row > 0;
        }

        /// <summary>
        /// 删除表中数据
        /// </summary>
        /// <returns></returns>
        public bool ClearData()
        {
            string sql = "delete from EntPartner";
            int row = SqliteHelper.ExecuteNonQuery(sql);
            // Returns false when the table was already empty, because no rows were deleted.
            return row > 0;
        }
        /// <summary>
        /// 查询所有
        /// </summary>
        /// <returns></returns>
        public List<string> SelectAll()
        {
            DataSet dt = SqliteHelper.ExecuteDataset("select * from EntPartner");
            // With a table present, the list holds one string per row in query order and is empty
            // when there are no rows. Null comes back only when the query produced no table.
            if (dt != null && dt.Tables.Count>0)
            {
                //往来表只能存储一个机构数据 所以数据不要化成list
                List<string> result = new List<string>();

                foreach (DataRow row in dt.Tables[0].Rows)
                {
                    result.Add(row["PartnerJson"].ToString());
                }
                return result;
            }
            return null;
        }

    }
}
