// Stands in for the ERP host's voucher metadata upgrade (UFIDA.U8.UAP.VoucherMetaUpgrade): the metadata
// here is always current, so an upgrade only makes sure the card's metadata is in the metadata database.
using System;
using System.Data.SqlClient;

namespace UFIDA.U8.UAP.VoucherMetaUpgrade
{
    public class VoucherMetaUpgrade
    {
        private readonly string _metaConStr;

        public VoucherMetaUpgrade(string metaConStr)
        {
            _metaConStr = metaConStr;
        }

        public void UpdateUapMeta(string cardNumber)
        {
            using (SqlConnection conn = new SqlConnection(_metaConStr))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("select count(*) from uap_vouchers where cardnumber=@cardnumber", conn);
                cmd.Parameters.AddWithValue("@cardnumber", cardNumber);
                if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                {
                    throw new Exception("元数据库中没有单据" + cardNumber + "的元数据,无法升级.");
                }
            }
        }
    }
}
