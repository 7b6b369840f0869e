// SMS stand-in: a local replacement for the SMS gateway that Belsalia.FlowCore.ConnectSmsAPI calls
// (POST {ServiceURL}/v1/make-call with the headers Api-Key, Api-Nonce, Api-Timestamp and Api-Sign).
// It is not the real service. It reads the key, the secret and its port from the app's
// appsettings.json (SmsConfig:5Connect), checks the key, the timestamp, the nonce and the signature
// the way ConnectSmsAPI makes it, checks the body's fields, records every accepted message in
// stubs/.run/sms-sent.jsonl and answers 200 with a JSON receipt; a request it refuses gets 400/401
// with a JSON error. GET /sent lists what it has recorded.
// Run: node sms-stub.js [path/to/appsettings.json]
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');
const path = require('path');

const settingsPath = process.argv[2] || path.join(__dirname, '..', '001_ExpressOA', 'src', 'appsettings.json');
const settings = JSON.parse(fs.readFileSync(settingsPath, 'utf8')).SmsConfig['5Connect'];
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
    const record = { call_id: crypto.randomUUID(), received_at: new Date().toISOString(), prefix_code: message.prefix_code, phone_number: message.phone_number, verification_code: code };
    sent.push(record);
    fs.appendFileSync(recordFile, JSON.stringify(record) + '\n');
    answer(res, 200, { code: 0, message: 'accepted', data: { call_id: record.call_id, phone_number: '+' + record.prefix_code + record.phone_number } });
}

http.createServer((req, res) => {
    let body = '';
    req.setEncoding('utf8');
    req.on('data', chunk => { body += chunk; });
    req.on('end', () => {
        if (req.method === 'POST' && req.url === '/v1/make-call') return makeCall(req, res, body);
        if (req.method === 'GET' && req.url === '/sent') return answer(res, 200, sent);
        answer(res, 404, { code: 404, message: 'not found' });
    });
}).listen(Number(serviceUrl.port), '127.0.0.1', () => console.log('SMS stand-in on ' + serviceUrl.origin));
