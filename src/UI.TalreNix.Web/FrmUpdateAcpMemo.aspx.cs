/*
 * Lets a user view and change the batch memo shared by the payment and voucher rows linked to one
 * cash record, which the query string picks by year and number. On first load the page makes sure
 * actPay and actPay1 have an acpBatchMemo column, then fills the text box with the current memo.
 * On save, one SQL text holding three UPDATE statements puts the new memo in place of the old
 * prefix in actPay, actPay1 and actMain. The key fields set in Page_Load on every request carry
 * the record from the load to the save handler.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MyDBTools;

namespace UI.TalreNix.Web
{
    public partial class FrmUpdateAcpMemo : System.Web.UI.Page
    {
        /// <summary>
        /// Set from the query string on every request, postbacks included, because a page instance
        /// does not survive between requests; TryParse leaves 0 when the value is missing or not a
        /// number.
        /// </summary>
        int intDefCsmYear;
        int intDefCsmNo;
        /// <summary>
        /// Used only for display in the label.
        /// </summary>
        string strDefCsmBatchNo; 

        protected void Page_Load(object sender, EventArgs e)
        {
            int.TryParse(Request.QueryString["csmYear"], out intDefCsmYear);
            int.TryParse(Request.QueryString["csmNo"], out intDefCsmNo);
            strDefCsmBatchNo = Request.QueryString["csmBatchNo"];

            // Only on the first request: on postback the label keeps its text through view state,
            // and the text box is not reloaded, so the user's edited memo reaches BtnSave_Click.
            if (!IsPostBack)
            {
                lbCsmBatchNo.Text = HttpUtility.HtmlEncode(strDefCsmBatchNo);
                // Must run before LoadAcpBatchMemo, because that query reads the acpBatchMemo
                // column that AddCol creates when it is absent.
                AddCol();
                //載入傳票補助單位摘要
                TBBatchAcpMemo.Text = LoadAcpBatchMemo();
            }
        }

        /// <summary>
        /// 載入傳票補助單位摘要
        /// </summary>
        /// <returns></returns>
        protected string LoadAcpBatchMemo()
        {
            StringBuilder sbSql = new StringBuilder();

            sbSql.Append("Select Distinct " + Environment.NewLine);
            sbSql.Append("          IsNull(P.acpBatchMemo,'') As acpBatchMemo " + Environment.NewLine);
            sbSql.Append("      FROM cashMain1 CM " + Environment.NewLine);
            sbSql.Append("              JOIN cashDtl1 CD ON CD.csmYear = CM.csmYear AND CD.csmNo = CM.csmNo " + Environment.NewLine);
            // Each detail row links to a payment through acmNoPrv, or through acmNo when acmNoPrv
            // is NULL; the left join plus IsNull turns a row with no matching payment into ''.
            sbSql.Append("                  LEFT JOIN actPay P ON P.acmYear=CD.acmYear AND P.acmNo=ISNULL(CD.acmNoPrv, CD.acmNo)  " + Environment.NewLine);
            sbSql.Append("                      AND P.acpPayYear=CD.acpPayYear AND P.acpPayNo=CD.acpPayNo AND IsNull(P.acmNo1,0)=CD.acmNo1 " + Environment.NewLine);
            sbSql.Append("      Where   CM.csmYear=@parCsmYear And CM.csmNo=@parCsmNo " + Environment.NewLine);
    
            DBBaseTool.ParameterCollection parameters = new DBBaseTool.ParameterCollection();

            parameters.Add(DBSQLTool.GetSqlParameter("@parCsmYear", intDefCsmYear, System.Data.SqlDbType.SmallInt));
            parameters.Add(DBSQLTool.GetSqlParameter("@parCsmNo", intDefCsmNo, System.Data.SqlDbType.SmallInt));

            System.Data.SqlClient.SqlConnection myConn = null;
            System.Data.SqlClient.SqlTransaction mySqlTransaction = null;

            // The query can return several distinct memos when linked payments differ; the text
            // box gets the single value GetDBVal yields, converted to text.
            return DBSQLTool.GetDBVal(sbSql.ToString(), parameters, ref myConn, ref mySqlTransaction).ToString();
        }

        /// <summary>
        /// 儲存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnSave_Click(object sender, EventArgs e)
        {
            StringBuilder sbSql = new StringBuilder();

            sbSql.Append(" --更新ActPay資料表 " + Environment.NewLine);
            // The new memo replaces the old batch prefix; for example, acpMemo 'OLD-rest',
            // acpBatchMemo 'OLD-' and parameter 'NEW-' give LEFT = 'OLD-', a match, RIGHT(8-4) =
            // 'rest', so the result is 'NEW-rest'.
            sbSql.Append(" UPDATE actPay SET acpMemo = @parAcpBatchMemo + " + Environment.NewLine);
            // When acpBatchMemo is NULL, LEN and LEFT return NULL and the comparison is not true,
            // so the ELSE branch prepends the new memo to the whole existing text.
            sbSql.Append(" (CASE WHEN LEFT(actPay.acpMemo, LEN(actPay.acpBatchMemo))=actPay.acpBatchMemo " + Environment.NewLine);
            sbSql.Append(" \t\tTHEN   RIGHT(actPay.acpMemo, LEN(actPay.acpMemo)-LEN(actPay.acpBatchMemo)) " + Environment.NewLine);
            sbSql.Append(" \t\tELSE " + Environment.NewLine);
            sbSql.Append(" \t\t\tactPay.acpMemo " + Environment.NewLine);
            sbSql.Append(" END) " + Environment.NewLine);
            sbSql.Append(" , acpBatchMemo = @parAcpBatchMemo " + Environment.NewLine);
            sbSql.Append("      FROM cashMain1 CM " + Environment.NewLine);
            sbSql.Append("              JOIN cashDtl1 CD ON CD.csmYear = CM.csmYear AND CD.csmNo = CM.csmNo " + Environment.NewLine);
            sbSql.Append("      Where   CM.csmYear=@parCsmYear And CM.csmNo=@parCsmNo " + Environment.NewLine);
            // NullIF makes a zero acmNoPrv fall back to acmNo, as a NULL one does.
            sbSql.Append("      AND actPay.acmYear=CD.acmYear AND actPay.acmNo=IsNull(NullIF(CD.acmNoPrv, 0), CD.acmNo) " + Environment.NewLine);
            // Only detail rows with a zero sub-number update actPay; rows with a sub-number are
            // matched against actPay1 below.
            sbSql.Append("      AND actPay.acpPayYear=CD.acpPayYear AND actPay.acpPayNo =CD.acpPayNo AND CD.acpPayNo1=0" + Environment.NewLine);

            sbSql.Append(" --更新ActPay1資料表 " + Environment.NewLine);
            sbSql.Append("; UPDATE actPay1 SET acpMemo = @parAcpBatchMemo +  " + Environment.NewLine);
            sbSql.Append(" (CASE WHEN LEFT(actPay1.acpMemo, LEN(actPay1.acpBatchMemo))=actPay1.acpBatchMemo " + Environment.NewLine);
            sbSql.Append(" \t\tTHEN  RIGHT(actPay1.acpMemo, LEN(actPay1.acpMemo)-LEN(actPay1.acpBatchMemo)) " + Environment.NewLine);
            sbSql.Append(" \t\tELSE " + Environment.NewLine);
            sbSql.Append(" \t\t\tactPay1.acpMemo " + Environment.NewLine);
            sbSql.Append(" END) " + Environment.NewLine);
            sbSql.Append(" , acpBatchMemo = @parAcpBatchMemo " + Environment.NewLine);
            sbSql.Append("      FROM cashMain1 CM " + Environment.NewLine);
            sbSql.Append("              JOIN cashDtl1 CD ON CD.csmYear = CM.csmYear AND CD.csmNo = CM.csmNo " + Environment.NewLine);
            sbSql.Append("      Where   CM.csmYear=@parCsmYear And CM.csmNo=@parCsmNo " + Environment.NewLine);
            sbSql.Append("      AND actPay1.acmYear=CD.acmYear AND actPay1.acmNo=IsNull(NullIF(CD.acmNoPrv,0), CD.acmNo) " + Environment.NewLine);
            // The same prefix swap is applied to actPay1, matched on its own acpPayNo1 sub-number.
            sbSql.Append("      AND actPay1.acpPayYear=CD.acpPayYear AND actPay1.acpPayNo =CD.acpPayNo AND actPay1.acpPayNo1=CD.acpPayNo1" + Environment.NewLine);

            sbSql.Append(" --更新actMain資料表 " + Environment.NewLine);
            sbSql.Append("; UPDATE actMain SET acmMemo = @parAcpBatchMemo +  " + Environment.NewLine);
            sbSql.Append(" (CASE WHEN LEFT(actMain.acmMemo, LEN(actMain.acmBatchMemo))=actMain.acmBatchMemo " + Environment.NewLine);
            sbSql.Append(" \t\tTHEN  RIGHT(actMain.acmMemo, LEN(actMain.acmMemo)-LEN(actMain.acmBatchMemo)) " + Environment.NewLine);
            sbSql.Append(" \t\tELSE " + Environment.NewLine);
            sbSql.Append(" \t\t\tactMain.acmMemo " + Environment.NewLine);
            sbSql.Append(" END) " + Environment.NewLine);
            sbSql.Append(" , acmBatchMemo = @parAcpBatchMemo " + Environment.NewLine);
            sbSql.Append("      FROM cashMain1 CM " + Environment.NewLine);
            sbSql.Append("              JOIN cashDtl1 CD ON CD.csmYear = CM.csmYear AND CD.csmNo = CM.csmNo " + Environment.NewLine);
            sbSql.Append("      Where   CM.csmYear=@parCsmYear And CM.csmNo=@parCsmNo " + Environment.NewLine);
            // actMain is matched on the detail row's acmNo directly, not through acmNoPrv, and
            // only rows whose acmKidNum is in the listed values are changed.
            sbSql.Append("      AND actMain.acmYear=CD.acmYear AND actMain.acmNo=CD.acmNo" + Environment.NewLine);
            sbSql.Append("      AND actMain.acmKidNum In ('Other', 'Trl1') " + Environment.NewLine);

            DBBaseTool.ParameterCollection parameters = new DBBaseTool.ParameterCollection();

            parameters.Add(DBSQLTool.GetSqlParameter("@parCsmYear", intDefCsmYear, System.Data.SqlDbType.SmallInt));
            parameters.Add(DBSQLTool.GetSqlParameter("@parCsmNo", intDefCsmNo, System.Data.SqlDbType.SmallInt));
            // All three statements take their new text from this one text box value.
            parameters.Add(DBSQLTool.GetSqlParameter("@parAcpBatchMemo", TBBatchAcpMemo.Text, System.Data.SqlDbType.VarChar));

            System.Data.SqlClient.SqlConnection myConn = null;
            System.Data.SqlClient.SqlTransaction mySqlTransaction = null;

            try
            {
                // All three UPDATEs go to the database as one command text, separated by
                // semicolons.
                DBSQLTool.GetDBExec(sbSql.ToString(), parameters, ref myConn, ref mySqlTransaction);

                MyWebTools.WebMsgBox.Show("更新成功。");
            }
            catch (Exception ex)
            {
                // The exception text is shown in place of the success message.
                MyWebTools.WebMsgBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Add New Column To AcpPay AcpPay1
        /// </summary>
        protected void AddCol()
        {
            // ALTER TABLE fails when the column already exists; the exception is swallowed, so
            // repeated page loads go on normally.
            string strSQL = " Alter Table actPay Add acpBatchMemo nvarchar(250);";

            System.Data.SqlClient.SqlConnection myConn = null;
            System.Data.SqlClient.SqlTransaction mySqlTransaction = null;
            try
            {
                DBSQLTool.GetDBExec(strSQL, null, ref myConn, ref mySqlTransaction);
            }
            catch (Exception)
            {
                //Do Nothing, 如果有一個Table已經新增成功，代表另一個一定有新增成功，所以不作任何行為。
            }
            // A separate try ensures actPay1 is altered even when the actPay statement threw.
            try
            {
                strSQL = " Alter Table actPay1 Add acpBatchMemo nvarchar(250);";
                DBSQLTool.GetDBExec(strSQL, null, ref myConn, ref mySqlTransaction);
            }
            catch (Exception)
            {
                //Do Nothing, 如果有一個Table已經新增成功，代表另一個一定有新增成功，所以不作任何行為。
            }
        }
    }
}
