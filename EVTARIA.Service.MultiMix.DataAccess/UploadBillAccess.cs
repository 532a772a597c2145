/*
 * Tracks prescription bills through upload and processing in the UploadBill table, one row per
 * BillCode. InsertUploadInParam creates the row with CurrentRequstTime '1', and
 * InsertUploadResponse then records the reply and sets ProcessState '0'. UpdateUploadInParam
 * rewrites the row on a retry with a caller-supplied attempt count, and InsertProcess stores the
 * outcome of a processing-status query. The query methods select rows by UploadState,
 * ProcessState, attempt count or UploadDate range. Null string arguments are bound as empty
 * strings throughout.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;

namespace EVTARIA.Service.MultiMix.DataAccess
{
    public class UploadBillAccess : BaseAccess
    {
        /// <summary>
        /// Attempt limit for GetUnUploadBill: a bill qualifies while its CurrentRequstTime is at
        /// most this value.
        /// </summary>
        private int AgainUploadTime = 6;
        public bool CheckBillCodeRepeat(string billcode)
        {
            string sql = "select BillCode from UploadBill where BillCode=@billcode";
            object obj= SqliteHelper.ExecuteScalar(sql, new SQLiteParameter("@billcode", billcode ?? string.Empty));
            // Returns true when no row has this code, meaning the code is not yet stored, and
            // false when it already exists.
            return obj == null;
        }
        /// <summary>
        /// 判断当前数据中是否有未上传成功的单据
        /// </summary>
        /// <param name="billcode"></param>
        /// <returns></returns>
        public bool IsHaveUnUpload(string billcode) {
            // In SQL, a row whose UploadState is NULL does not satisfy != 'succeed', so such rows
            // are skipped here and by the other != filters in this class.
            string sql = "select BillCode from UploadBill where UploadState!='succeed' and BillCode=@billcode";
            object obj = SqliteHelper.ExecuteScalar(sql, new SQLiteParameter("@billcode", billcode ?? string.Empty));
            // Returns true when no unsucceeded row exists for the code, either because the bill is
            // absent or because its state is 'succeed'.
            return obj == null;
        }
        /// <summary>
        /// 首次上传 用于保存上传入参信息
        /// </summary>
        /// <param name="billcode"></param>
        /// <param name="inparam"></param>
        /// <param name="filepath"></param>
        /// <param name="uploadinaram"></param>
        /// <returns></returns>
        public bool InsertUploadInParam(string billcode, string inparam ,string filepath,string uploadinaram)
        {
            // UploadState and ProcessState are left out, so they keep their column defaults until
            // InsertUploadResponse or UpdateUploadInParam sets them. The attempt counter starts at
            // '1'.
            string sql = "insert into UploadBill(BillCode,InParam,CurrentRequstTime,UploadDate,UploadFileName,UploadInParam) values(@billcode,@inparam,@requstTime,@uploadDate,@filepath,@uploadinaram)";
            int row = SqliteHelper.ExecuteNonQuery(sql,
                                        new SQLiteParameter("@billcode", billcode ?? string.Empty),
                                        new SQLiteParameter("@inparam", inparam ?? string.Empty),
                                        new SQLiteParameter("@requstTime", "1"),
                                        new SQLiteParameter("@uploadDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                                        new SQLiteParameter("@filepath", filepath ?? string.Empty),
                                        new SQLiteParameter("@uploadinaram", uploadinaram ?? string.Empty));

            return row > 0;
        }

        /// <summary>
        /// 更新上传信息
        /// </summary>
        /// <param name="billcode"></param>
        /// <param name="uploadinaram"></param>
        /// <param name="response"></param>
        /// <param name="uploadstate"></param>
        /// <param name="filepath"></param>
        /// <param name="requstTime"></param>
        /// <returns></returns>
        public bool UpdateUploadInParam(string billcode, string uploadinaram, string response, string uploadstate, string filepath, int requstTime)
        {
            // Overwrites every upload field, including the attempt count supplied by the caller.
            // UploadDate is reset to now, so the date queries find a retried bill by its latest
            // attempt.
            string sql = "update UploadBill set UploadInParam=@uploadinaram,Response=@response,UploadState=@uploadstate,UploadFileName=@filepath,CurrentRequstTime=@requstTime,UploadDate=@uploadDate where BillCode=@billcode";
            int row = SqliteHelper.ExecuteNonQuery(sql,
                                        new SQLiteParameter("@uploadinaram", uploadinaram ?? string.Empty),
                                        new SQLiteParameter("@response", response ?? string.Empty),
                                        new SQLiteParameter("@uploadstate", uploadstate ?? string.Empty),
                                        new SQLiteParameter("@filepath", filepath ?? string.Empty),
                                        new SQLiteParameter("@requstTime", requstTime.ToString()),
                                        new SQLiteParameter("@uploadDate", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                                        new SQLiteParameter("@billcode", billcode ?? string.Empty));
            return row > 0;
        }
        /// <summary>
        /// 初次上传 用于保存返回结果
        /// </summary>
        /// <param name="response"></param>
        /// <param name="uploadstate"></param>
        /// <param name="billcode"></param>
        /// <returns></returns>
        public bool InsertUploadResponse(string response, string uploadstate,  string billcode)
        {
            // Setting ProcessState '0' makes the bill eligible for GetQueryProcess once
            // UploadState is 'succeed'.
            string sql = "update UploadBill set Response=@response,UploadState=@uploadstate,ProcessState='0' where BillCode=@billcode";
            int row = SqliteHelper.ExecuteNonQuery(sql,
                                        new SQLiteParameter("@response", response ?? string.Empty),
                                        new SQLiteParameter("@uploadstate", uploadstate ?? string.Empty),
                                        new SQLiteParameter("@billcode", billcode ?? string.Empty));
            return row > 0;
        }
        /// <summary>
        /// 保存处方单查询处方的返回结果和处理状况
        /// </summary>
        /// <param name="inparam"></param>
        /// <param name="response"></param>
        /// <param name="processstate"></param>
        /// <param name="processdate"></param>
        /// <param name="billcode"></param>
        /// <returns></returns>
        public bool InsertProcess(string inparam, string response, string processstate, string processdate, string billcode)
        {
            // processdate is stored exactly as passed; no format is applied here.
            string sql = "update UploadBill set QueryProcessStateInParam=@inparam,QueryProcessStateResponse=@response,ProcessState=@processstate,ProcessDate=@processdate where BillCode=@billcode";
            int row = SqliteHelper.ExecuteNonQuery(sql,
                                        new SQLiteParameter("@inparam", inparam ?? string.Empty),
                                        new SQLiteParameter("@response", response ?? string.Empty),
                                        new SQLiteParameter("@processstate", processstate ?? string.Empty),
                                        new SQLiteParameter("@processdate", processdate ?? string.Empty),
                                        new SQLiteParameter("@billcode", billcode ?? string.Empty));
            return row > 0;
        }
        /// <summary>
        /// 通过处方单号删除一条数据
        /// </summary>
        /// <param name="billcode"></param>
        /// <returns></returns>
        public bool DeleteBillInfo(string billcode)
        {
            string sql = "delete from UploadBill where BillCode=@billcode";
            int row = SqliteHelper.ExecuteNonQuery(sql, new SQLiteParameter("@billcode", billcode ?? string.Empty));
            // Returns false when no row had the code.
            return row > 0;
        }
        /// <summary>
        /// 通过处方单号查询一条数据
        /// </summary>
        /// <param name="billcode"></param>
        /// <returns></returns>
        public DataTable GetBillInfoByCode(string billcode)
        {
            string sql = "select * from UploadBill where BillCode=@billcode";
            // When the code is not found, the result is an empty table with no columns.
            return SqliteHelper.ExecuteDataTable(sql, new SQLiteParameter("@billcode", billcode ?? string.Empty));
        }
        /// <summary>
        /// 获取需查询处理结果的单据
        /// </summary>
        /// <returns></returns>
        public DataTable GetQueryProcess()
        {
            // Selects bills that uploaded successfully and whose processing is still '0' or '1'.
            // Any other ProcessState value drops out of the status polling.
            string sql= "select * from UploadBill where UploadState='succeed' and ProcessState in ('0','1')";
            return SqliteHelper.ExecuteDataTable(sql);
            }
        /// <summary>
        /// 查询尚未上传成功并且上传次数小于等于6次的单据
        /// </summary>
        /// <returns></returns>
        public DataTable GetUnUploadBill()
        {
            // The limit is placed into the SQL as a number: a bill at attempt 6 still qualifies,
            // and one at attempt 7 does not.
            string sql = "select * from UploadBill where CurrentRequstTime<=" + AgainUploadTime + " and UploadState!='succeed'";
            return SqliteHelper.ExecuteDataTable(sql);
        }
        /// <summary>
        /// 查询所有尚未上传成功的单据
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllUnUploadBill()
        {
            // Unlike GetUnUploadBill, this ignores the attempt count.
            string sql = "select * from UploadBill where UploadState!='succeed'";
            return SqliteHelper.ExecuteDataTable(sql);
        }
        /// <summary>
        /// 通过处方单编号查询尚未上传成功的单据
        /// </summary>
        /// <param name="billcode"></param>
        /// <returns></returns>
        public DataTable GetUnUploadBillByCode(string billcode)
        {
            string sql = "select * from UploadBill where UploadState!='succeed' and BillCode=@billcode";
            return SqliteHelper.ExecuteDataTable(sql, new SQLiteParameter("@billcode", billcode ?? string.Empty));
        }
        /// <summary>
        /// 通过日期查询处方
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public DataTable GetBillByDate(string start,string end) {
            // BETWEEN includes both ends and compares against the stored yyyy-MM-dd HH:mm:ss text,
            // so the bounds must use the same format to order correctly.
            string sql = "select * from UploadBill where UploadDate between @start and @end";
            return SqliteHelper.ExecuteDataTable(sql,
                                        new SQLiteParameter("@start", start ?? string.Empty),
                                        new SQLiteParameter("@end", end ?? string.Empty));
        }
        /// <summary>
        /// 通过日期查询处方
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="pageindex"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        public DataTable GetBillByDate(string start, string end,int pageindex,int pagesize)
        {
            // pageindex is 0-based here, unlike ExecutePager: pageindex 2 with pagesize 10 gives
            // limit 10 offset 20, which returns rows 21 to 30.
            string sql = string.Format("select * from UploadBill where UploadDate between @start and @end limit {0} offset {1}", pagesize, pageindex*pagesize);
            return SqliteHelper.ExecuteDataTable(sql,
                                        new SQLiteParameter("@start", start ?? string.Empty),
                                        new SQLiteParameter("@end", end ?? string.Empty));
        }
        /// <summary>
        /// 通过日期查询处方数量
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public int GetBillCountByDate(string start, string end)
        {
            string sql = "select count(BillCode) from UploadBill where UploadDate between @start and @end";
            // A count query always returns one number, so the result is 0 when nothing matches.
            return Convert.ToInt32(SqliteHelper.ExecuteScalar(sql,
                                        new SQLiteParameter("@start", start ?? string.Empty),
                                        new SQLiteParameter("@end", end ?? string.Empty)));
        }
    }
}
