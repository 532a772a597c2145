/*
 * Loads the first row of the Encrypt table into an Encrypt model, copying its Code and Key columns
 * as strings. Other rows are ignored, and an empty table gives null.
 */
using System.Linq;
using System.Data;
using System.Data.SQLite;
using EVTARIA.Service.MultiMix.DataAccess.DBUtility;
using EVTARIA.Service.MultiMix.Model;

namespace EVTARIA.Service.MultiMix.DataAccess
{
    public class EncryptAccess
    {
        public Encrypt GetEncryptInfo()
        {
            DataTable dt = SqliteHelper.ExecuteDataTable("select * from Encrypt");
            if (dt != null && dt.Rows.Count > 0)
            {
                Encrypt encryptInfo = new Encrypt();
                encryptInfo.Code = dt.Rows[0]["Code"].ToString();
                encryptInfo.Key = dt.Rows[0]["Key"].ToString();
                return encryptInfo;
            }
            return null;
        }
    }
}
