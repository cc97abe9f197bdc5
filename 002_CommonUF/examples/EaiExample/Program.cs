using System;
using System.Data;
using System.IO;
using CommonUF.EAI;
using CommonUF.UAP;

namespace EaiExample
{
    /// <summary>
    /// What a caller of CommonUF.EAI does: reads the config, sets the ERP address, sends a voucher and takes it
    /// back, imports a DataSet of two tables and runs SQL through 001's Service.asmx.
    /// Arguments: base url (default http://127.0.0.1:8080), config folder (default config).
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080";
            string config = Path.GetFullPath(args.Length > 1 ? args[1] : "config");
            string msg = string.Empty;

            new ModelBase().InitConfig(config);
            CommonUF.EAI.BizCommon.Init(url, string.Empty);

            bool ok = BizPZ.ToUF("voucher", "PZ0001", ref msg);
            Console.WriteLine("ToUF voucher PZ0001: " + ok + ", " + msg);
            Console.WriteLine("SPExec: c_UF of PZ0001 = " + CommonUF.EAI.BizCommon.SPExec("SELECT c_UF FROM T_PZ_Main WHERE c_Code = 'PZ0001'"));
            ok = BizPZ.ToUFUn("voucher", "PZ0001", ref msg);
            Console.WriteLine("ToUFUn voucher PZ0001: " + ok + ", " + msg);

            DataSet ds = new DataSet();
            DataTable head = ds.Tables.Add("ufinterface");
            foreach (string column in "KeyNo,c_Code,c_Type,i_Year,i_Period,d_Date,i_Attach,c_Maker,c_Sender".Split(','))
            {
                head.Columns.Add(column);
            }
            head.Rows.Add("9", "PZ0009", "记", "2026", "12", "2026-12-09", "0", "李四", "example");
            DataTable entry = ds.Tables.Add("ufinterface/voucher/voucher_body/entry,0,KeyNo,KeyNo");
            foreach (string column in "KeyNo,i_Row,c_Account,c_Abstract,n_Debit,n_Credit".Split(','))
            {
                entry.Columns.Add(column);
            }
            entry.Rows.Add("9", "1", "6602", "办公用品", "50.00", "0");
            entry.Rows.Add("9", "2", "1001", "办公用品", "0", "50.00");
            ok = CommonUF.EAI.BizCommon.Incept_Add("voucher", ds, "u8voucher_id", ref msg);
            Console.WriteLine("Incept_Add voucher PZ0009: " + ok + ", " + msg);
        }
    }
}
