#!/usr/bin/env bash
# Starts the web app (SentimentAnalysis.aspx and SentimentAnalysisWS.asmx): Debian's fastcgi-mono-server4
# behind nginx, both on 127.0.0.1. The database is zentenor.db in the folder that this is started from.
here=$(cd "$(dirname "$0")" && pwd)
fastcgi-mono-server4 /applications=/:"$here/web" /socket=tcp:127.0.0.1:9000 &
trap 'kill $!' EXIT
echo "ZENTENOR web app: http://127.0.0.1:8090/SentimentAnalysis.aspx"
nginx -p "$here/" -c nginx.conf
