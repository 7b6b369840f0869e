// SMS stand-in: a local replacement for the two SMS gateways the app calls. It is not the real service.
// - Belsalia.FlowCore.ConnectSmsAPI: POST {ServiceURL}/v1/make-call with the headers Api-Key,
//   Api-Nonce, Api-Timestamp and Api-Sign. Checked: key, timestamp, nonce and signature (made the
//   way ConnectSmsAPI makes it) and the body's fields; answered 200 with a JSON receipt, or 400/401.
// - Belsalia.FlowCore.TencentCloudSms: POST {Endpoint}/ with X-TC-Action: SendSms and a
//   TC3-HMAC-SHA256 Authorization header. Checked: action, SecretId, timestamp, signature and the
//   body's fields; answered 200 with Response.SendStatusSet (Code "Ok") or Response.Error.
// Keys, secrets and the port come from the app's appsettings.json (SmsConfig). Every accepted
// message is recorded in stubs/.run/sms-sent.jsonl; GET /sent lists what it has recorded.
// Run: node sms-stub.js [path/to/appsettings.json]
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');
const path = require('path');

const settingsPath = process.argv[2] || path.join(__dirname, '..', '001_ExpressOA', 'src', 'appsettings.json');
const smsConfig = JSON.parse(fs.readFileSync(settingsPath, 'utf8')).SmsConfig;
const settings = smsConfig['5Connect'];
const tencent = smsConfig.TencentCloud;
const serviceUrl = new URL(settings.ServiceURL);
const recordFile = path.join(__dirname, '.run', 'sms-sent.jsonl');
const seenNonces = new Set();
const sent = [];
fs.mkdirSync(path.dirname(recordFile), { recursive: true });

// ConnectSmsAPI: str1 = secret+timestamp+nonce+uri+key+body; str2 = str1 + Base64(SHA-512(str1));
// sign = "\x" + upper-case hex of HMAC-SHA512(secret, str2)
function expectedSign(timestamp, nonce, uri, body) {
    const str1 = settings.ApiSecret + timestamp + nonce + uri + settings.ApiKey + body;
    const str2 = str1 + crypto.createHash('sha512').update(str1, 'utf8').digest('base64');
    return '\\x' + crypto.createHmac('sha512', settings.ApiSecret).update(str2, 'ascii').digest('hex').toUpperCase();
}

function record(fields) {
    const entry = Object.assign({ call_id: crypto.randomUUID(), received_at: new Date().toISOString() }, fields);
    sent.push(entry);
    fs.appendFileSync(recordFile, JSON.stringify(entry) + '\n');
    return entry;
}

function answer(res, status, body) {
    res.writeHead(status, { 'Content-Type': 'application/json' });
    res.end(JSON.stringify(body));
}

function makeCall(req, res, body) {
    const h = req.headers;
    if (h['api-key'] !== settings.ApiKey) return answer(res, 401, { code: 401, message: 'unknown Api-Key' });
    const timestamp = Number(h['api-timestamp']);
    if (!timestamp || Math.abs(Date.now() - timestamp) > 5 * 60 * 1000) return answer(res, 401, { code: 401, message: 'Api-Timestamp out of range' });
    if (!h['api-nonce'] || seenNonces.has(h['api-nonce'])) return answer(res, 401, { code: 401, message: 'Api-Nonce missing or used' });
    if (h['api-sign'] !== expectedSign(h['api-timestamp'], h['api-nonce'], '/v1/make-call', body)) return answer(res, 401, { code: 401, message: 'Api-Sign does not match' });
    seenNonces.add(h['api-nonce']);
    let message;
    try { message = JSON.parse(body); } catch (e) { return answer(res, 400, { code: 400, message: 'body is not JSON' }); }
    const code = message.prefixed_param && message.prefixed_param.verification_code;
    if (!/^\d+$/.test(message.prefix_code || '') || !/^\d+$/.test(message.phone_number || '') || !/^\d+$/.test(code || '')) {
        return answer(res, 400, { code: 400, message: 'prefix_code, phone_number and prefixed_param.verification_code must be digits' });
    }
    const entry = record({ sender: '5Connect', prefix_code: message.prefix_code, phone_number: message.phone_number, verification_code: code });
    answer(res, 200, { code: 0, message: 'accepted', data: { call_id: entry.call_id, phone_number: '+' + entry.prefix_code + entry.phone_number } });
}

// TC3-HMAC-SHA256 as TencentCloudSms signs: canonical request over content-type and host
function tencentSign(h, body) {
    const sha256 = s => crypto.createHash('sha256').update(s, 'utf8').digest('hex');
    const hmac = (key, s) => crypto.createHmac('sha256', key).update(s, 'utf8').digest();
    const date = new Date(Number(h['x-tc-timestamp']) * 1000).toISOString().slice(0, 10);
    const canonical = 'POST\n/\n\ncontent-type:' + h['content-type'] + '\nhost:' + h.host + '\n\ncontent-type;host\n' + sha256(body);
    const scope = date + '/sms/tc3_request';
    const toSign = 'TC3-HMAC-SHA256\n' + h['x-tc-timestamp'] + '\n' + scope + '\n' + sha256(canonical);
    const key = hmac(hmac(hmac('TC3' + tencent.SecretKey, date), 'sms'), 'tc3_request');
    return 'TC3-HMAC-SHA256 Credential=' + tencent.SecretId + '/' + scope + ', SignedHeaders=content-type;host, Signature=' + crypto.createHmac('sha256', key).update(toSign, 'utf8').digest('hex');
}

function sendSms(req, res, body) {
    const h = req.headers;
    const requestId = crypto.randomUUID();
    const error = (code, message) => answer(res, 200, { Response: { Error: { Code: code, Message: message }, RequestId: requestId } });
    if (h['x-tc-action'] !== 'SendSms') return error('InvalidAction', 'only SendSms is served here');
    if (Math.abs(Date.now() / 1000 - Number(h['x-tc-timestamp'])) > 300) return error('AuthFailure.SignatureExpire', 'X-TC-Timestamp out of range');
    if (h.authorization !== tencentSign(h, body)) return error('AuthFailure.SignatureFailure', 'signature does not match');
    let message;
    try { message = JSON.parse(body); } catch (e) { return error('InvalidParameter', 'body is not JSON'); }
    const phones = message.PhoneNumberSet || [];
    if (message.SmsSdkAppId !== tencent.SmsSdkAppId || message.TemplateId !== tencent.TemplateId || !phones.length || !phones.every(p => /^\+\d+$/.test(p))) {
        return error('InvalidParameterValue', 'SmsSdkAppId, TemplateId or PhoneNumberSet is wrong');
    }
    const statuses = phones.map(p => {
        const entry = record({ sender: 'TencentCloud', phone_number: p, sign_name: message.SignName, template_param: message.TemplateParamSet || [] });
        return { SerialNo: entry.call_id, PhoneNumber: p, Fee: 1, SessionContext: '', Code: 'Ok', Message: 'send success', IsoCode: '' };
    });
    answer(res, 200, { Response: { SendStatusSet: statuses, RequestId: requestId } });
}

http.createServer((req, res) => {
    let body = '';
    req.setEncoding('utf8');
    req.on('data', chunk => { body += chunk; });
    req.on('end', () => {
        if (req.method === 'POST' && req.url === '/v1/make-call') return makeCall(req, res, body);
        if (req.method === 'POST' && req.url === '/') return sendSms(req, res, body);
        if (req.method === 'GET' && req.url === '/sent') return answer(res, 200, sent);
        answer(res, 404, { code: 404, message: 'not found' });
    });
}).listen(Number(serviceUrl.port), '127.0.0.1', () => console.log('SMS stand-in on ' + serviceUrl.origin));
