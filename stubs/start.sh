#!/usr/bin/env bash
# Starts the stand-ins for the outside services, in the background on 127.0.0.1, at the ports that
# 001_ExpressOA/src/appsettings.json names: s3rver (Amazon S3 and S3-compatible storage, with both
# buckets made at start), azurite (Azure Blob), sms-stub.js (the SMS gateway), print-stub.js (the print
# service; needs Debian's chromium) and sso-stub.js (single sign-on, reading the users of the database that
# ConnectionStrings__Default names, else appsettings.json's). Their process ids go to stubs/.run/*.pid;
# stubs/stop.sh ends them. Run `npm ci` in stubs/ first.
set -euo pipefail
cd "$(dirname "$0")"
SETTINGS=../001_ExpressOA/src/appsettings.json
setting() { node -e "const s=require('$SETTINGS');console.log($1)"; }
mkdir -p .run/s3

S3_PORT=$(setting "new URL(s.CloudStorage.AmazonS3.ServiceURL).port")
S3_BUCKET=$(setting "s.CloudStorage.AmazonS3.BucketName")
S3C_BUCKET=$(setting "s.CloudStorage.S3Compatible.BucketName")
BLOB_PORT=$(setting "new URL(/BlobEndpoint=([^;]+)/.exec(s.CloudStorage.AzureBlob.ConnectionString)[1]).port")
SMS_PORT=$(setting "new URL(s.SmsConfig['5Connect'].ServiceURL).port")
PRINT_PORT=$(setting "new URL(s.PrintService.ServiceURL).port")
SSO_PORT=$(setting "new URL(s.SsoConfig.ServiceURL).port")

node_modules/.bin/s3rver -d .run/s3 -a 127.0.0.1 -p "$S3_PORT" --silent \
    --configure-bucket "$S3_BUCKET" --configure-bucket "$S3C_BUCKET" > .run/s3rver.log 2>&1 &
echo $! > .run/s3rver.pid
node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort "$BLOB_PORT" \
    --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent > .run/azurite.log 2>&1 &
echo $! > .run/azurite.pid
node sms-stub.js "$SETTINGS" > .run/sms-stub.log 2>&1 &
echo $! > .run/sms-stub.pid
node print-stub.js "$SETTINGS" > .run/print-stub.log 2>&1 &
echo $! > .run/print-stub.pid
node sso-stub.js "$SETTINGS" > .run/sso-stub.log 2>&1 &
echo $! > .run/sso-stub.pid

for port in "$S3_PORT" "$BLOB_PORT" "$SMS_PORT" "$PRINT_PORT" "$SSO_PORT"; do
    for i in $(seq 1 30); do
        (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && continue 2
        sleep 1
    done
    echo "stand-in on port $port did not start; see stubs/.run/*.log" >&2
    exit 1
done
echo "stand-ins: s3rver :$S3_PORT, azurite :$BLOB_PORT, sms-stub :$SMS_PORT, print-stub :$PRINT_PORT, sso-stub :$SSO_PORT"
