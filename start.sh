#!/usr/bin/env bash
# 建置並啟動頁面：PostgreSQL、SQL Server 替身 (stubs/SqlServer)、fastcgi-mono-server4 與 nginx；Ctrl-C 全部停止
set -e
cd "$(dirname "$0")"
app=$PWD/src/UI.TalreNix.Web db=${DB:-talrenix} tmp=$(mktemp -d)
dotnet build -v q src/UI.TalreNix.Web
dotnet build -v q -o "$tmp/stub" stubs/SqlServer
service postgresql start
su postgres -c "createuser -s root" 2>/dev/null || true
createdb "$db" 2>/dev/null && psql -q "$db" -f "$app/App_Data/TalreNix.sql" || true
trap 'kill $(jobs -p); service postgresql stop' EXIT
dotnet "$tmp/stub/SqlServer.dll" "Host=/var/run/postgresql;Database=$db;Username=root" &
fastcgi-mono-server4 /applications=/:"$app" /socket=tcp:127.0.0.1:9000 &
cat > "$tmp/nginx.conf" <<CONF
daemon off; pid nginx.pid; error_log stderr;
events {}
http { access_log off; server { listen 127.0.0.1:8080; root $app; location / {
    include /etc/nginx/fastcgi_params; fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:9000;
    fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
nginx -p "$tmp" -c "$tmp/nginx.conf" &
until (: </dev/tcp/127.0.0.1/1433 && : </dev/tcp/127.0.0.1/9000) 2>/dev/null; do sleep 1; done
echo "http://127.0.0.1:8080/FrmUpdateAcpMemo.aspx?csmYear=115&csmNo=7&csmBatchNo=B115-007"
wait
