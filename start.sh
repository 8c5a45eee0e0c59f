#!/usr/bin/env bash
# 构建程序，在 127.0.0.1 上启动替身服务（更新文件、SQL Server），然后启动程序。
# 没有桌面时：xvfb-run -a bash start.sh
set -e
cd "$(dirname "$0")"
root=$(pwd)
dotnet build src -c Release
out=src/bin/Release/net48
cp "$out/AccountReconciliationApp.exe" stubs/update/  # 更新替身提供的“安装程序”
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/update &
python3 stubs/sqlserver/tds_server.py 14330 &
trap 'kill $(jobs -p)' EXIT
cd "$out"
FONTCONFIG_FILE="$root/fonts.conf" MONO_IOMAP=all mono AccountReconciliationApp.exe
