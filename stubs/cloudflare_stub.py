#!/usr/bin/env python3
# Stand-in for the two outside services that the program calls, for tests and local tries only:
# the check-IP page (GET /) and the DNS host's JSON API (GET /api_json.html). It serves the
# account, zone and records of zone.json beside it and keeps edits in memory while it runs.
# Start: python3 stubs/cloudflare_stub.py (listens on 127.0.0.1:8053 until stopped).
import ipaddress, json, os, re
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlsplit, parse_qs

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'zone.json')) as f:
    DATA = json.load(f)
LABEL = re.compile(r'^[A-Za-z0-9_]([A-Za-z0-9-]{0,61}[A-Za-z0-9])?$')


def fits(rtype, content):
    try:
        address = ipaddress.ip_address(content)
    except ValueError:
        address = None
    if rtype == 'A':
        return isinstance(address, ipaddress.IPv4Address)
    if rtype == 'AAAA':
        return isinstance(address, ipaddress.IPv6Address)
    if rtype in ('CNAME', 'MX', 'NS'):
        labels = content.rstrip('.').split('.')
        return address is None and len(content) <= 253 and all(LABEL.match(l) for l in labels)
    return True


def error(msg):
    return {'result': 'error', 'msg': msg}


def api(q):
    if q.get('tkn') != DATA['account']['tkn'] or q.get('email') != DATA['account']['email']:
        return error('Invalid token or e-mail.')
    if q.get('z') != DATA['zone']:
        return error('Unknown zone: %s' % q.get('z', ''))
    records = DATA['records']
    if q.get('a') == 'rec_load_all':
        recs = {'has_more': False, 'count': len(records), 'objs': records}
        return {'result': 'success', 'msg': None, 'response': {'recs': recs}}
    if q.get('a') == 'rec_edit':
        rec = next((r for r in records if r['rec_id'] == q.get('id')), None)
        if rec is None:
            return error('No record with id %s.' % q.get('id', ''))
        if not fits(q.get('type', ''), q.get('content', '')):
            return error('%s is not valid content for a %s record.' % (q.get('content', ''), q.get('type', '')))
        rec.update((k, q.get(k, '')) for k in ('type', 'name', 'content', 'ttl', 'service_mode'))
        return {'result': 'success', 'msg': None, 'response': {'rec': {'obj': rec}}}
    return error('Unknown action: %s' % q.get('a', ''))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == '/':
            body = ('<html><head><title>Current IP Check</title></head><body>Current IP Address: %s</body></html>'
                    % self.client_address[0])
            kind = 'text/html'
        elif url.path == '/api_json.html':
            query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
            body, kind = json.dumps(api(query)), 'application/json'
        else:
            return self.send_error(404)
        data = body.encode()
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(('127.0.0.1', 8053), Handler).serve_forever()
