#!/usr/bin/env bash
# 頁面測試：以 start.sh 啟動，用 curl 操作頁面 (GET、POST 表單)，用 psql 讀資料庫
cd "$(dirname "$0")/.."
export DB=talrenix_test pass=0 fail=0 url=http://127.0.0.1:8080/FrmUpdateAcpMemo.aspx
service postgresql start >/dev/null && su postgres -c "dropdb --if-exists $DB" 2>/dev/null
setsid bash start.sh >/tmp/talrenix.log 2>&1 &
trap "kill -- -$!; wait" EXIT
until grep -q ^http /tmp/talrenix.log; do kill -0 $! || { cat /tmp/talrenix.log; exit 1; }; sleep 1; done
sql() { psql -qtAX $DB -c "$1"; }
ok() { if grep -qz -- "$2" <<<"$3"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL $1: $2"; fi; }
get() { curl -s "$url?$1" >/tmp/talrenix.html; cat /tmp/talrenix.html; }
field() { sed -n "s/.*id=\"$1\" value=\"\([^\"]*\)\".*/\1/p" /tmp/talrenix.html; }
save() { get "$query" >/dev/null; curl -s "$url?$query" --data-urlencode __VIEWSTATE="$(field __VIEWSTATE)" \
  --data-urlencode __EVENTVALIDATION="$(field __EVENTVALIDATION)" --data-urlencode TBBatchAcpMemo="$1" --data-urlencode BtnSave=儲存; }
rows() { sql "select string_agg(m, ' ' order by m collate \"C\") from (select acpMemo || '|' || coalesce(acpBatchMemo, '') m from actPay
  union all select acpMemo || '|' || coalesce(acpBatchMemo, '') from actPay1 union all select acmMemo || '|' || coalesce(acmBatchMemo, '') from actMain) t"; }
sql "insert into cashMain1 values (115, 7); insert into cashDtl1 values (115, 7, 115, 1, null, 0, 115, 1, 0), (115, 7, 115, 2, null, 0, 115, 2, 1), (115, 7, 114, 3, null, 0, 115, 3, 0);
  insert into actPay values (115, 1, 115, 1, 0, '舊a'), (115, 2, 115, 2, 0, 'b'), (114, 3, 115, 3, 0, 'f');
  insert into actPay1 values (115, 2, 115, 2, 1, 'c'), (114, 3, 115, 3, 0, 'g');
  insert into actMain values (115, 1, 'Trl1', 'd', null), (115, 2, 'Pay1', 'e', null), (114, 3, 'Other', 'h', null)"

ok "no query string" '<span id="lbCsmBatchNo"></span>.*<input type="text" name="TBBatchAcpMemo" id="TBBatchAcpMemo" />' "$(get)"
ok "AddCol" 2 "$(sql "select count(*) from information_schema.columns where column_name = 'acpbatchmemo'")"
sql "update actPay set acpBatchMemo = '舊'"
query="csmYear=115&csmNo=7&csmBatchNo=B%3C1%261"
ok open '<span id="lbCsmBatchNo">B&lt;1&amp;1</span>.*value="舊"' "$(get "$query")"
ok save 'alert("更新成功。")' "$(save 新一)"
ok "save rows" '^b|舊 e| 新一a|新一 新一c|新一 新一d|新一 新一f|新一 新一g|新一 新一h|新一' "$(rows)"
save 新二 >/dev/null
ok "save again rows" '^b|舊 e| 新二a|新二 新二c|新二 新二d|新二 新二f|新二 新二g|新二 新二h|新二' "$(rows)"
ok "too long" 'alert("value too long[^"[:cntrl:]]*");' "$(save "$(printf %0251d 0)")"
ok "too long rows" '^b|舊 e| 新二a|新二 新二c|新二 新二d|新二 新二f|新二 新二g|新二 新二h|新二' "$(rows)"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
