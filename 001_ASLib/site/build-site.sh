#!/usr/bin/env bash
# Builds the site folder of the web service LicProtectorWS (after "dotnet build AS6.sln -c Release") and an nginx
# configuration that hands every request to fastcgi-mono-server4:
#   bash 001_ASLib/site/build-site.sh DIR PORT FCGIPORT [connection string AS3]
# DIR/site: LicProtectorWS.asmx, Web.config, log.config, the configuration of 001_ASLib/config and bin/ with the built dlls
# DIR/nginx.conf: nginx on 127.0.0.1:PORT (in the foreground), FastCGI to 127.0.0.1:FCGIPORT
set -eu
dir=$(mkdir -p "$1" && cd "$1" && pwd); port=$2; fcgiport=$3
lib=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$dir/site/bin" "$dir/nginx"
cp -r "$lib"/site/LicProtectorWS.asmx "$lib"/site/Web.config "$lib"/site/log.config "$lib"/config/* "$dir/site/"
cp "$lib"/bin/Release/net48/*.dll "$dir/site/bin/"
if [ $# -ge 4 ]; then sed -i "s|connectionString=\"[^\"]*\"|connectionString=\"$4\"|" "$dir/site/Web.config"; fi
cat > "$dir/nginx.conf" <<EOF
daemon off;
master_process off;
pid $dir/nginx/nginx.pid;
error_log $dir/nginx/error.log;
events {}
http {
    access_log $dir/nginx/access.log;
    client_body_temp_path $dir/nginx/body;
    fastcgi_temp_path $dir/nginx/fastcgi;
    server {
        listen 127.0.0.1:$port;
        root $dir/site;
        location / {
            fastcgi_pass 127.0.0.1:$fcgiport;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
EOF
