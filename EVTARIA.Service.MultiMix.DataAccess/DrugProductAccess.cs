/*
 * Reads drug reference data and stores synchronisation progress in SQLite through SqliteHelper.
 * Drug lookups query DrugInfo directly by product number, or indirectly through code prefixes held
 * in DrugRelationCode. The other methods read or update one of two SynDrugTime rows, keyed
 * 'BaseDataSyn' and 'DifferentDataSyn', each holding a current page, a total page count and a last
 * change time. The update methods return true only when the keyed row matched, so they change
 * nothing if that row does not exist.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;

namespace EVTARIA.Service.MultiMix.DataAccess
{
    public class DrugProductAccess                 
    {

        #region test
        /// <summary>
        /// 执行sql
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool ExecuteSQL(string sql)
        {
           // Runs the caller's SQL text unchanged and returns true only when the statement reports
           // at least one affected row.
           int row=  SqliteHelper.ExecuteNonQuery(sql);          
           return row > 0;
        }
        #endregion

        /// <summary>
        /// 通过药品编号获取药品信息
        /// </summary>
        /// <param name="drugId"></param>
        /// <returns></returns>
        public DataTable GetDrugInfoByID(string drugId)
        {
            string sql = "select * from DrugInfo where prodSeqNo=@drugId";
            // A null id is bound as an empty string, which matches only a product whose prodSeqNo
            // is empty.
            return SqliteHelper.ExecuteDataTable(sql, new SQLiteParameter("@drugId", drugId ?? string.Empty));
        }
        /// <summary>
        /// 通过药品条码获取药品信息
        /// </summary>
        /// <param name="drugCode"></param>
        /// <returns></returns>
        public DataTable GetDrugInfoByCode(string drugCode)
        {
            // Here the stored columns form the LIKE pattern and the barcode is the tested value. A
            // barcode matches when it begins with codePrefix followed by resCode: prefix '69' with
            // resCode '123' matches '69123456'. Any '%' or '_' in the stored columns act as
            // wildcards.
            string sql = "SELECT * FROM DrugInfo where prodSeqNo in (select prodSeqNo from DrugRelationCode where @drugCode like (codePrefix || resCode || '%'))";
            return SqliteHelper.ExecuteDataTable(sql, new SQLiteParameter("@drugCode", drugCode ?? string.Empty)); 
        }
        /// <summary>
        /// 获取药品基础数据同步当前页码
        /// </summary>
        /// <returns></returns>
        public int GetSynDrugCurrentTime()
        {
            string sql = "select CurrentTime from SynDrugTime where KeyWord='BaseDataSyn'";
            object obj = SqliteHelper.ExecuteScalar(sql);

            // A missing row gives page 1, so synchronisation starts from the first page.
            return obj != null ? Convert.ToInt32(obj) : 1;
        }
        /// <summary>
        /// 保存药品基础数据总页数
        /// </summary>
        /// <param name="totalNum"></param>
        /// <returns></returns>
        public bool SaveSynDrugTotalNum(int totalNum)
        {
            // The values are formatted into the SQL text. The local timestamp uses yyyy-MM-dd
            // HH:mm:ss, which sorts as text in time order.
            string sql= string.Format("update SynDrugTime set TotalNum='{0}',LastChangeTime='{1}' where KeyWord='BaseDataSyn'",totalNum,System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            int row= SqliteHelper.ExecuteNonQuery(sql);
            return row > 0;
        }
        /// <summary>
        /// 保存药品基础数据当前页码
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public bool SaveSynDrugCurrentTime(int currentTime)
        {
            // Like SaveSynDrugTotalNum, this also refreshes LastChangeTime on the base-data row.
            string sql = string.Format("update SynDrugTime set CurrentTime='{0}',LastChangeTime='{1}' where KeyWord='BaseDataSyn'", currentTime, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            int row = SqliteHelper.ExecuteNonQuery(sql);
            return row > 0;
        }
        /// <summary>
        /// 保存药品变更数据最后变更时间
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool SaveSynDrugDifferentLastTime(DateTime date)
        {
            // Stores the given date, not the current time. For the 'DifferentDataSyn' row, only
            // this method writes LastChangeTime; its TotalNum and CurrentTime setters leave it
            // untouched.
            string sql = string.Format("update SynDrugTime set LastChangeTime='{0}' where KeyWord='DifferentDataSyn'", date.ToString("yyyy-MM-dd HH:mm:ss"));

            int row = SqliteHelper.ExecuteNonQuery(sql);
            return row > 0;
        }
        /// <summary>
        /// 获取药品变更数据最后变更时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetSynDrugDifferentLastTime()
        {
            string sql = "select LastChangeTime from SynDrugTime where KeyWord='DifferentDataSyn'";
            object obj = SqliteHelper.ExecuteScalar(sql);

            // A missing row gives DateTime.MinValue, which is earlier than any stored time.
            return obj != null ? Convert.ToDateTime(obj) : DateTime.MinValue ;
        }
        /// <summary>
        /// 保存药品变更数据总页数
        /// </summary>
        /// <param name="totalNum"></param>
        /// <returns></returns>
        public bool SaveSynDrugDifferentTotalNum(int totalNum)
        {
            string sql = string.Format("update SynDrugTime set TotalNum='{0}' where KeyWord='DifferentDataSyn'", totalNum);

            int row = SqliteHelper.ExecuteNonQuery(sql);
            return row > 0;
        }
        /// <summary>
        /// 保存药品变更数据当前页码
        /// </summary>
        /// <param name="currentTime"></param>
        /// <returns></returns>
        public bool SaveSynDrugDifferentCurrentTime(int currentTime)
        {
            string sql = string.Format("update SynDrugTime set CurrentTime='{0}' where KeyWord='DifferentDataSyn'", currentTime);

            int row = SqliteHelper.ExecuteNonQuery(sql);
            return row > 0;
        }
        /// <summary>
        /// 判断从接口获取的药品数据中产品编号是否存在于本地数据库
        /// </summary>
        /// <param name="drugId"></param>
        /// <returns></returns>
        public bool IsExistDrugID(string drugId)
        {
            string sql = "select prodSeqNo from DrugInfo where prodSeqNo=@drugId";
            object obj= SqliteHelper.ExecuteScalar(sql, new SQLiteParameter("@drugId", drugId ?? string.Empty));
            // The product exists when the scalar query returns a value; ExecuteScalar gives null
            // when no row matches.
            return obj != null;
        }
    }
}
