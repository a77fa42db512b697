-- 頁面所用的資料表 (SQL Server 與 PostgreSQL 皆可執行)；acpBatchMemo 由頁面的 AddCol 新增
CREATE TABLE cashMain1 (csmYear smallint, csmNo smallint);
CREATE TABLE cashDtl1 (csmYear smallint, csmNo smallint, acmYear smallint, acmNo int, acmNoPrv int, acmNo1 int, acpPayYear smallint, acpPayNo int, acpPayNo1 int);
CREATE TABLE actPay (acmYear smallint, acmNo int, acpPayYear smallint, acpPayNo int, acmNo1 int, acpMemo varchar(250));
CREATE TABLE actPay1 (acmYear smallint, acmNo int, acpPayYear smallint, acpPayNo int, acpPayNo1 int, acpMemo varchar(250));
CREATE TABLE actMain (acmYear smallint, acmNo int, acmKidNum varchar(10), acmMemo varchar(250), acmBatchMemo varchar(250));
