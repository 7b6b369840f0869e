// Single-sign-on stand-in: a local replacement for the sign-on service that the web API's system and user
// controllers call (WebProcess.execute_by_cookie, GMFSecurity.Civil_DecryptSSO, the menu's access token). It is
// not the real service. Its users are this program's own users: it reads org_user of the app's database
// (ConnectionStrings__Default from the environment, else ConnectionStrings:Default of appsettings.json) and checks
// the password the way the app's sign-in does (SM3 or SHA-512, Base64, per LoginManager:SM3PasswordEnable).
// - POST /sso/login   form userid, password -> 200 JSON {userid, sappSessionId, AccessToken, lang_code} and the
//                     cookies userid, sappSessionId, AccessToken, lang_code; 401 when the sign-in fails
// - POST /sso/session form sappSessionId   -> 200 JSON {userid, AccessToken, lang_code}; 401 for an unknown or
//                     expired session
// - POST /sso/decrypt form sappSessionId   -> 200 the session as XML: CONFIG_PARAMETER with COLUMN key/value
//                     items USER_ID and LANG_CD, and PARAM name="ERROR_MSG" carrying the access token; 401 otherwise
// - POST /sso/token   form AccessToken     -> 200 JSON {userid, lang_code}; 401 otherwise
// - POST /sso/logout  form sappSessionId   -> 200, the session ends
// Sessions live in memory for SsoConfig:SessionMinutes (default 60) after their last use.
// Port from SsoConfig:ServiceURL in appsettings.json. Run: node sso-stub.js [path/to/appsettings.json]
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');
const path = require('path');
const { Client } = require('pg');

const settingsPath = process.argv[2] || path.join(__dirname, '..', '001_ExpressOA', 'src', 'appsettings.json');
const settings = JSON.parse(fs.readFileSync(settingsPath, 'utf8'));
const serviceUrl = new URL(process.env.SsoConfig__ServiceURL || settings.SsoConfig.ServiceURL);
const sessionMinutes = Number(settings.SsoConfig.SessionMinutes) || 60;
const sm3Enabled = (settings.LoginManager || {}).SM3PasswordEnable !== false;
const connectionString = process.env.ConnectionStrings__Default || settings.ConnectionStrings.Default;
const sessions = new Map();

// "Host=..;Port=..;Database=..;Username=..;Password=.." as the app writes it
function pgConfig(text) {
    const parts = Object.fromEntries(text.split(';').filter(Boolean).map(p => {
        const i = p.indexOf('=');
        return [p.slice(0, i).trim().toLowerCase(), p.slice(i + 1).trim()];
    }));
    return { host: parts.host, port: Number(parts.port || 5432), database: parts.database, user: parts.username, password: parts.password };
}

async function findUser(userid) {
    const client = new Client(pgConfig(connectionString));
    await client.connect();
    try {
        const result = await client.query(
            'SELECT user_id, password, culture FROM org_user WHERE user_id = $1 AND user_status = 0 AND NOT disabled', [userid]);
        return result.rows[0];
    } finally {
        await client.end();
    }
}

function passwordHash(password) {
    return crypto.createHash(sm3Enabled ? 'sm3' : 'sha512').update(password, 'utf8').digest('base64');
}

function sameText(a, b) {
    const x = Buffer.from(String(a)), y = Buffer.from(String(b));
    return x.length === y.length && crypto.timingSafeEqual(x, y);
}

function liveSession(id) {
    const session = id && sessions.get(id);
    if (!session) return null;
    if (session.expires < Date.now()) {
        sessions.delete(id);
        return null;
    }
    session.expires = Date.now() + sessionMinutes * 60000;
    return session;
}

function xmlText(s) {
    return String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
}

function answer(res, status, body, headers) {
    const json = typeof body !== 'string';
    res.writeHead(status, Object.assign({ 'Content-Type': json ? 'application/json' : 'application/xml; charset=utf-8' }, headers || {}));
    res.end(json ? JSON.stringify(body) : body);
}

async function login(res, form) {
    const user = form.userid ? await findUser(form.userid) : null;
    if (!user || !user.password || !sameText(user.password, passwordHash(form.password || ''))) {
        return answer(res, 401, { message: 'wrong user or password' });
    }
    const session = {
        userid: user.user_id, sappSessionId: crypto.randomBytes(24).toString('hex'), AccessToken: crypto.randomBytes(24).toString('hex'),
        lang_code: user.culture || '', expires: Date.now() + sessionMinutes * 60000
    };
    sessions.set(session.sappSessionId, session);
    const cookies = ['userid', 'sappSessionId', 'AccessToken', 'lang_code'].map(k => k + '=' + encodeURIComponent(session[k]) + '; Path=/; HttpOnly');
    answer(res, 200, { userid: session.userid, sappSessionId: session.sappSessionId, AccessToken: session.AccessToken, lang_code: session.lang_code }, { 'Set-Cookie': cookies });
}

async function handle(req, res, form) {
    if (req.method !== 'POST') return answer(res, 404, { message: 'not found' });
    if (req.url === '/sso/login') return login(res, form);
    if (req.url === '/sso/token') {
        const session = [...sessions.values()].find(s => form.AccessToken && sameText(s.AccessToken, form.AccessToken));
        return session && liveSession(session.sappSessionId) ? answer(res, 200, { userid: session.userid, lang_code: session.lang_code })
            : answer(res, 401, { message: 'unknown access token' });
    }
    const session = liveSession(form.sappSessionId);
    if (req.url === '/sso/logout') {
        sessions.delete(form.sappSessionId);
        return answer(res, 200, { message: 'signed out' });
    }
    if (!session) {
        return req.url === '/sso/decrypt' ? answer(res, 401, '<SSO_RES version="2.0"><PARAM name="ERROR_MSG" value="unknown session"/></SSO_RES>')
            : answer(res, 401, { message: 'unknown session' });
    }
    if (req.url === '/sso/session') return answer(res, 200, { userid: session.userid, AccessToken: session.AccessToken, lang_code: session.lang_code });
    if (req.url === '/sso/decrypt') {
        return answer(res, 200, '<SSO_RES version="2.0"><CONFIG_PARAMETER>' +
            '<COLUMN key="USER_ID" value="' + xmlText(session.userid) + '"/><COLUMN key="LANG_CD" value="' + xmlText(session.lang_code) + '"/>' +
            '<PARAM name="ERROR_MSG" value="' + xmlText(session.AccessToken) + '"/></CONFIG_PARAMETER></SSO_RES>');
    }
    answer(res, 404, { message: 'not found' });
}

http.createServer((req, res) => {
    let body = '';
    req.setEncoding('utf8');
    req.on('data', chunk => { body += chunk; });
    req.on('end', () => {
        const form = Object.fromEntries(new URLSearchParams(body));
        handle(req, res, form).catch(err => answer(res, 500, { message: err.message }));
    });
}).listen(Number(serviceUrl.port), '127.0.0.1', () => console.log('SSO stand-in on ' + serviceUrl.origin));
