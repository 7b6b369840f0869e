// Print stand-in: a local replacement for the remote print service that Brasator.FlowCore.PrintService
// (and Brasator.PrintService.PrintServiceClient, HTMLConverter and the flow/config/option pages over it) call.
// It is not the real service. PDF and JPEG files are made by Debian's chromium (--headless --print-to-pdf,
// --screenshot); Word files carry the HTML as an altChunk part, which Word renders on opening.
// - POST {ServiceURL}/authadmin/api/<call>: a multipart form with ApiKey, CurrentCulture, Expires (Unix seconds),
//   IsTest (printtestpdf only), Signature and data. Checked: ApiKey, Expires not passed, and Signature =
//   upper-case hex of HMAC-SHA512(SecretKey, the other fields but data sorted by name as "k=v" joined by "&"),
//   as PrintService signs them; data is the Base64 of the model's JSON (ExpressBase.Common.Extensions).
//     checkstatus                                   -> ServiceStatus
//     printonepdf, convertonetopdf, printtestpdf    -> one HtmlToPdfModel to PDF
//     printmultipdf, convertmultitopdf              -> the pages of MultiHtmlToPdfModel's HTML in one PDF
//     printonedocx, convertonetodocx                -> one HtmlToDocxModel to .docx
//     printmultidocx, convertmultitodocx            -> MultiHtmlToDocxModel's HTML in one .docx
//   Answer: PrintServiceResult (ReturnCode "0", DownloadURL to GET the file), or ReturnCode "401"/"400"/"500".
// - GET /authadmin/api/status: ServiceStatus with TotalCount, PendingCount, PrintingCount (print_status page).
// - GET /download/<name>: a file made above.
// - GET /Label/CNLabel/YHLabelCn800.aspx?...: the pick-up label (query values printed on it) as JPEG (print_test).
// Keys, port and chromium command come from the app's appsettings.json (PrintService); files go to
// stubs/.run/print/. Run: node print-stub.js [path/to/appsettings.json]
'use strict';
const crypto = require('crypto');
const fs = require('fs');
const http = require('http');
const os = require('os');
const path = require('path');
const zlib = require('zlib');
const { execFile } = require('child_process');

const settingsPath = process.argv[2] || path.join(__dirname, '..', '001_ExpressOA', 'src', 'appsettings.json');
const settings = JSON.parse(fs.readFileSync(settingsPath, 'utf8')).PrintService;
const serviceUrl = new URL(settings.ServiceURL);
const chromium = settings.Chromium || 'chromium';
const outDir = path.join(__dirname, '.run', 'print');
fs.mkdirSync(outDir, { recursive: true });
const counts = { total: 0, pending: 0, printing: 0 };
let chromiumBusy = Promise.resolve();

function answer(res, status, body, type) {
    res.writeHead(status, { 'Content-Type': type || 'application/json; charset=utf-8' });
    res.end(type ? body : JSON.stringify(body));
}

function result(code, fields) {
    return Object.assign({ ReturnCode: code, ReturnFileName: null, ErrorMessage: null, DownloadMethod: null, DownloadURL: null, TotalMilliseconds: null }, fields);
}

function serviceStatus(check) {
    return {
        ReturnCode: '0', HealthStatus: 'Healthy', ErrorMessage: null,
        ServiceEndpoints: [{ ServiceName: 'print stand-in', Region: (check && check.CheckRegion) || 'local', ServiceURL: serviceUrl.origin, Endpoint: '/authadmin/api', Protocol: serviceUrl.protocol.replace(':', '') }],
        PreloadURLs: [], TotalCount: counts.total, PendingCount: counts.pending, PrintingCount: counts.printing
    };
}

// multipart/form-data: name -> text of the part
function parseMultipart(body, contentType) {
    const m = /boundary=(?:"([^"]+)"|([^;]+))/i.exec(contentType || '');
    if (!m) return null;
    const boundary = Buffer.from('--' + (m[1] || m[2]).trim());
    const fields = {};
    let pos = body.indexOf(boundary);
    while (pos >= 0) {
        const start = pos + boundary.length;
        if (body.slice(start, start + 2).toString() === '--') break;
        const next = body.indexOf(boundary, start);
        if (next < 0) break;
        const part = body.slice(start + 2, next - 2);
        const split = part.indexOf('\r\n\r\n');
        const headers = part.slice(0, split).toString('utf8');
        const name = /name="?([^";\r\n]+)"?/i.exec(headers);
        if (name) fields[name[1]] = part.slice(split + 4).toString('utf8');
        pos = next;
    }
    return fields;
}

function checkSigned(fields) {
    if (!fields) return 'not a multipart form';
    if (fields.ApiKey !== settings.AccessKey) return 'unknown ApiKey';
    if (!(Number(fields.Expires) >= Math.floor(Date.now() / 1000) - 5)) return 'request expired';
    const raw = Object.keys(fields).filter(k => k !== 'Signature' && k !== 'data').sort().map(k => k + '=' + fields[k]).join('&');
    const expected = crypto.createHmac('sha512', settings.SecretKey).update(raw, 'utf8').digest('hex').toUpperCase();
    if (fields.Signature !== expected) return 'Signature does not match';
    return null;
}

function run(args, counted) {
    // one chromium at a time, each with its own profile folder; a counted job moves from pending to printing
    const job = chromiumBusy.then(() => new Promise((resolve, reject) => {
        if (counted) { counts.pending--; counts.printing++; }
        const profile = fs.mkdtempSync(path.join(os.tmpdir(), 'print-stub-'));
        execFile(chromium, ['--headless', '--no-sandbox', '--disable-gpu', '--hide-scrollbars', '--user-data-dir=' + profile].concat(args),
            { timeout: 60000 }, (err, stdout, stderr) => {
                fs.rmSync(profile, { recursive: true, force: true });
                if (counted) counts.printing--;
                err ? reject(new Error(stderr || err.message)) : resolve();
            });
    }));
    chromiumBusy = job.catch(() => {});
    return job;
}

function escapeHtml(text) {
    return String(text == null ? '' : text).replace(/[&<>"]/g, c => ({ '&': '&amp;', '<': '&lt;', '>': '&gt;', '"': '&quot;' })[c]);
}

// One HTML page from the model's header, body and footer, with the page size, orientation and margins (points)
function pageHtml(model, bodies) {
    const size = (model.PageSize || 'A4') + (model.Landscape ? ' landscape' : ' portrait');
    const margin = [model.MarginTop, model.MarginRight, model.MarginBottom, model.MarginLeft].map(v => (Number(v) || 0) + 'pt').join(' ');
    const head = '<meta charset="utf-8"><title>' + escapeHtml(model.InformationTitle || '') + '</title>'
        + (model.InformationAuthor ? '<meta name="author" content="' + escapeHtml(model.InformationAuthor) + '">' : '')
        + '<style>@page { size: ' + size + '; margin: ' + margin + '; } .print-stub-break { break-after: page; }</style>';
    const body = bodies.map(b => '<div class="print-stub-break">' + (b.HtmlHeaderCss || b.HtmlFooterCss || b.HtmlCss ? '<style>' + (b.HtmlHeaderCss || '') + (b.HtmlFooterCss || '') + (b.HtmlCss || '') + '</style>' : '')
        + (b.HtmlHeader || '') + (b.HtmlBody || b.HtmlSource || '') + (b.HtmlFooter || '') + '</div>').join('');
    return '<!DOCTYPE html><html><head>' + head + '</head><body>' + body + '</body></html>';
}

function outName(fileName, ext) {
    const base = path.basename(String(fileName || 'print').replace(/\\/g, '/')).replace(/[^\w.\-]/g, '_').replace(/\.[^.]*$/, '');
    return crypto.randomUUID().replace(/-/g, '').slice(0, 12) + '-' + (base || 'print') + ext;
}

async function makePdf(html, name) {
    const htmlFile = path.join(outDir, name.replace(/\.pdf$/, '.html'));
    fs.writeFileSync(htmlFile, html);
    await run(['--no-pdf-header-footer', '--print-to-pdf=' + path.join(outDir, name), 'file://' + htmlFile], true);
    fs.unlinkSync(htmlFile);
}

// Minimal .docx (stored zip) whose body is the HTML as an altChunk
function makeDocx(model, htmls, name) {
    const landscape = model.Landscape !== false;
    const sizes = { A3: [16838, 23811], A4: [11906, 16838], A5: [8391, 11906], Letter: [12240, 15840], Legal: [12240, 20160] };
    let [w, h] = sizes[model.PageSize] || sizes.A4;
    if (landscape) [w, h] = [h, w];
    const twip = v => Math.round((Number(v) || 0) * 20);
    const files = {
        '[Content_Types].xml': '<?xml version="1.0" encoding="UTF-8" standalone="yes"?><Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types"><Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/><Default Extension="xml" ContentType="application/xml"/><Default Extension="html" ContentType="text/html"/><Override PartName="/word/document.xml" ContentType="application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"/></Types>',
        '_rels/.rels': '<?xml version="1.0" encoding="UTF-8" standalone="yes"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships"><Relationship Id="rId1" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument" Target="word/document.xml"/></Relationships>',
        'word/_rels/document.xml.rels': '<?xml version="1.0" encoding="UTF-8" standalone="yes"?><Relationships xmlns="http://schemas.openxmlformats.org/package/2006/relationships">'
            + htmls.map((x, i) => '<Relationship Id="chunk' + i + '" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk" Target="chunk' + i + '.html"/>').join('') + '</Relationships>',
        'word/document.xml': '<?xml version="1.0" encoding="UTF-8" standalone="yes"?><w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main" xmlns:r="http://schemas.openxmlformats.org/officeDocument/2006/relationships"><w:body>'
            + htmls.map((x, i) => '<w:altChunk r:id="chunk' + i + '"/>').join('')
            + '<w:sectPr><w:pgSz w:w="' + w + '" w:h="' + h + '"' + (landscape ? ' w:orient="landscape"' : '') + '/><w:pgMar w:top="' + twip(model.MarginTop) + '" w:right="' + twip(model.MarginRight) + '" w:bottom="' + twip(model.MarginBottom) + '" w:left="' + twip(model.MarginLeft) + '" w:header="0" w:footer="0" w:gutter="0"/></w:sectPr></w:body></w:document>'
    };
    htmls.forEach((x, i) => { files['word/chunk' + i + '.html'] = '<html><head><meta charset="utf-8"></head><body>' + x + '</body></html>'; });
    const parts = [], central = [];
    let offset = 0;
    for (const [fileName, text] of Object.entries(files)) {
        const data = Buffer.from(text, 'utf8'), nameBuf = Buffer.from(fileName), crc = zlib.crc32(data);
        const local = Buffer.alloc(30);
        local.writeUInt32LE(0x04034b50, 0); local.writeUInt16LE(20, 4); local.writeUInt32LE(crc, 14);
        local.writeUInt32LE(data.length, 18); local.writeUInt32LE(data.length, 22); local.writeUInt16LE(nameBuf.length, 26);
        const entry = Buffer.alloc(46);
        entry.writeUInt32LE(0x02014b50, 0); entry.writeUInt16LE(20, 4); entry.writeUInt16LE(20, 6); entry.writeUInt32LE(crc, 16);
        entry.writeUInt32LE(data.length, 20); entry.writeUInt32LE(data.length, 24); entry.writeUInt16LE(nameBuf.length, 28); entry.writeUInt32LE(offset, 42);
        parts.push(local, nameBuf, data); central.push(entry, nameBuf);
        offset += 30 + nameBuf.length + data.length;
    }
    const centralBuf = Buffer.concat(central), end = Buffer.alloc(22);
    end.writeUInt32LE(0x06054b50, 0); end.writeUInt16LE(central.length / 2, 8); end.writeUInt16LE(central.length / 2, 10);
    end.writeUInt32LE(centralBuf.length, 12); end.writeUInt32LE(offset, 16);
    fs.writeFileSync(path.join(outDir, name), Buffer.concat(parts.concat([centralBuf, end])));
}

async function convert(call, model, fields) {
    const started = Date.now();
    counts.total++; counts.pending++;
    let name;
    if (/docx$/.test(call)) {
        counts.pending--;
        const items = /multi/.test(call) ? (model.MultiHtmlToDocxList || []) : [model];
        name = outName(model.FileName, '.docx');
        makeDocx(items[0] || {}, items.map(i => i.HtmlSource || ''), name);
    } else {
        const items = /multi/.test(call) ? (model.MultiHtmlToPdfList || []) : [model];
        if (!items.some(i => i && (i.HtmlBody || i.HtmlHeader || i.HtmlFooter))) {
            counts.pending--;
            throw Object.assign(new Error('no HTML to print'), { code: '400' });
        }
        name = outName(model.FileName, '.pdf');
        await makePdf(pageHtml(Object.assign({}, items[0], { InformationTitle: model.InformationTitle || items[0].InformationTitle, InformationAuthor: model.InformationAuthor || items[0].InformationAuthor }), items), name);
    }
    return result('0', {
        ReturnFileName: model.FileName || name, DownloadMethod: 'GET', DownloadURL: serviceUrl.origin + '/download/' + name,
        ErrorMessage: fields.IsTest === '1' ? 'test print: ' + call + ' received ' + Object.keys(model).length + ' settings' : null,
        TotalMilliseconds: String(Date.now() - started)
    });
}

async function label(query, res) {
    const [width, height] = (query.get('imageSize') || '60x60').split('x').map(v => Math.max(60, Math.min(2000, Number(v) || 60)));
    const lines = ['pickUpMark', 'taobaoOrderID', 'deviceID', 'userGUID', 'token'].filter(k => query.get(k)).map(k => '<div>' + escapeHtml(k) + ': ' + escapeHtml(query.get(k)) + '</div>');
    const name = outName('label', '.jpg');
    const htmlFile = path.join(outDir, name.replace(/\.jpg$/, '.html'));
    fs.writeFileSync(htmlFile, '<!DOCTYPE html><html><head><meta charset="utf-8"></head><body style="margin:2px;font:6px sans-serif;background:#fff">' + lines.join('') + '</body></html>');
    counts.total++;
    await run(['--window-size=' + width + ',' + height, '--screenshot=' + path.join(outDir, name), 'file://' + htmlFile]);
    fs.unlinkSync(htmlFile);
    answer(res, 200, fs.readFileSync(path.join(outDir, name)), 'image/jpeg');
}

const server = http.createServer((req, res) => {
    const chunks = [];
    req.on('data', c => chunks.push(c));
    req.on('end', async () => {
        const url = new URL(req.url, serviceUrl.origin);
        try {
            if (req.method === 'GET' && url.pathname === (settings.StatusPath || '/authadmin/api/status')) return answer(res, 200, serviceStatus(null));
            if (req.method === 'GET' && url.pathname.startsWith('/download/')) {
                const file = path.join(outDir, path.basename(decodeURIComponent(url.pathname.slice(10))));
                if (!fs.existsSync(file)) return answer(res, 404, result('404', { ErrorMessage: 'no such file' }));
                return answer(res, 200, fs.readFileSync(file), file.endsWith('.pdf') ? 'application/pdf' : 'application/vnd.openxmlformats-officedocument.wordprocessingml.document');
            }
            if (req.method === 'GET' && url.pathname === '/Label/CNLabel/YHLabelCn800.aspx') return await label(url.searchParams, res);
            const call = /^\/authadmin\/api\/(\w+)$/.exec(url.pathname);
            if (req.method !== 'POST' || !call) return answer(res, 404, result('404', { ErrorMessage: 'unknown call ' + req.method + ' ' + url.pathname }));
            const fields = parseMultipart(Buffer.concat(chunks), req.headers['content-type']);
            const refused = checkSigned(fields);
            if (refused) return answer(res, 401, result('401', { ErrorMessage: refused }));
            let model;
            try { model = JSON.parse(Buffer.from(fields.data || '', 'base64').toString('utf8')); } catch (e) { return answer(res, 400, result('400', { ErrorMessage: 'data is not Base64 JSON' })); }
            if (call[1] === 'checkstatus') return answer(res, 200, serviceStatus(model));
            if (!/^(print|convert)(one|multi|test)(to)?(pdf|docx)$/.test(call[1])) return answer(res, 404, result('404', { ErrorMessage: 'unknown call ' + call[1] }));
            return answer(res, 200, await convert(call[1], model || {}, fields));
        } catch (e) {
            return answer(res, e.code === '400' ? 400 : 500, result(e.code === '400' ? '400' : '500', { ErrorMessage: e.message }));
        }
    });
});
server.listen(Number(serviceUrl.port), serviceUrl.hostname, () => console.log('print stand-in on ' + serviceUrl.origin));
