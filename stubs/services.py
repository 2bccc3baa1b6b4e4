#!/usr/bin/env python3
"""Stand-in for the outside services the libraries call, in one process on 127.0.0.1:
- the storage service: Account.svc, Bucket.svc, Content.svc (WCF WebHttp JSON, wrapped bodies),
  upload.ashx and download.ashx; state kept under the data folder;
- the update service: /config/get, /config/now, /tracking/post, /package/get;
- the online config service: /OnlineConfigService.svc/GetOnlineConfig.
Requests that come through it as a proxy (absolute URI) are served by their path.

  python3 stubs/services.py --port N --data DIR [--token BASE64] [--account KEY:PRIVATE:PRODUCT]...
                            [--bucket KEY:NAME]...

DIR/update.json:       {"config": {KEY: VALUE}, "packages": {ENV: [Package]}, "blocked": [ADDRESS]}
DIR/onlineconfig.json: {ID: {"parameters": [{"Name": N, "Values": [V]}], "token": optional}}
DIR/storage.json and DIR/contents/ hold the storage service's accounts, buckets and contents.
"""
import argparse, datetime, hashlib, json, os, re, threading, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlsplit
from xml.etree import ElementTree

# SenderFaultErrorCode of the storage contract
GENERIC, MISSING, UNAUTHORIZED = 0x100, 0x12D, 0x12E
NONEXISTENT_KEY, BAD_SIGNATURE, UNCONFIRMED_KEY = 0x191, 0x192, 0x193
INVALID_PRODUCT, INVALID_BUCKET, BUCKET_EXISTS, BAD_BUCKET_NAME = 0x1F5, 0x259, 0x25A, 0x25B
INVALID_KEY, CONTENT_UNAVAILABLE, URL_EXPIRED, UPLOAD_INCOMPLETE = 0x25C, 0x25D, 0x25E, 0x25F
UNEXPECTED = 0x100  # ReceiverFault.ERR_COMMON_UNEXPECTED_NUMBER


class Fault(Exception):
    def __init__(self, number, description, sender=True):
        super().__init__(description)
        self.body = {'ErrorNumber': number, 'Description': description, 'IsSenderFault': sender}


def signature(values, private_key):
    """The contract's rule: names sorted and lower-cased, each followed by its value, then the key."""
    text = ''.join(k.lower() + v for k, v in sorted(values.items(), key=lambda kv: kv[0].lower()))
    return hashlib.md5((text + private_key).encode('utf-8')).hexdigest()


def wcf_date(timestamp):
    return '/Date(%d)/' % int(timestamp * 1000)


def to_json(value):
    # WCF writes dates as "\/Date(ms)\/"; its reader takes only that escaped form.
    return re.sub(r'"/Date\((\d+)\)/"', r'"\\/Date(\1)\\/"', json.dumps(value)).encode('utf-8')


class Storage:
    def __init__(self, folder, token, accounts, buckets):
        self.folder, self.token, self.lock = folder, token, threading.RLock()
        self.path = os.path.join(folder, 'storage.json')
        self.state = {'accounts': {}}
        if os.path.exists(self.path):
            with open(self.path) as f:
                self.state = json.load(f)
        for seed in accounts:
            key, private, product = seed.split(':', 2)
            self.state['accounts'].setdefault(key, self.new_account(key, private, product, key, '', '', False))
        for seed in buckets:
            key, name = seed.split(':', 1)
            self.account(key)['buckets'].setdefault(name, {'description': '', 'created': time.time(), 'contents': {}})
        self.save()

    @staticmethod
    def new_account(key, private, product, name, description, owner, pending):
        return {'api_key': key, 'api_key_private': private, 'product': product, 'name': name,
                'description': description, 'owner': owner, 'PendingActivation': pending, 'buckets': {}}

    def save(self):
        with open(self.path, 'w') as f:
            json.dump(self.state, f)

    @staticmethod
    def account_dto(a):
        return {k: a[k] for k in ('api_key', 'api_key_private', 'product', 'name', 'description', 'owner', 'PendingActivation')}

    # --- checks shared by the calls ---
    def check_token(self, headers):
        if self.token is None or headers.get('Ubi-token') != self.token:
            raise Fault(UNAUTHORIZED, 'The token is not valid')

    def account(self, key):
        if not key:
            raise Fault(MISSING, 'API key is missing')
        a = self.state['accounts'].get(key)
        if a is None:
            raise Fault(NONEXISTENT_KEY, 'The api key does not exist')
        return a

    def signed(self, values, sig):
        """The account of a signed call whose signature covers values."""
        if not sig:
            raise Fault(MISSING, 'Request signature is missing')
        a = self.account(values.get('api_key'))
        if a['PendingActivation']:
            raise Fault(UNCONFIRMED_KEY, 'The api key is not confirmed')
        if signature(values, a['api_key_private']) != sig:
            raise Fault(BAD_SIGNATURE, 'The signature is not valid')
        return a

    @staticmethod
    def bucket(a, name):
        if name not in a['buckets']:
            raise Fault(INVALID_BUCKET, 'The bucket does not exist')
        return a['buckets'][name]

    @staticmethod
    def content(b, key):
        if key not in b['contents']:
            raise Fault(INVALID_KEY, 'The key does not exist')
        return b['contents'][key]

    def blob(self, key, bucket, name):
        return os.path.join(self.folder, 'contents', quote(key, ''), quote(bucket, ''), quote(name, ''))

    # --- Account.svc ---
    def account_call(self, method, path, query, body, headers):
        if method == 'POST' and path == '':
            for field in ('name', 'owner', 'product', 'requester'):
                if not body.get(field):
                    raise Fault(MISSING, 'A %s is required' % field)
            key = uuid.uuid4().hex
            a = self.new_account(key, uuid.uuid4().hex, body['product'], body['name'],
                                 body.get('description') or '', body['owner'], True)
            self.state['accounts'][key] = a
            return self.account_dto(a)
        if method == 'GET' and path == 'GetDistinctProducts':
            return sorted({a['product'] for a in self.state['accounts'].values()})
        self.check_token(headers)
        if method == 'PUT' and path == '':
            a = self.account(body.get('apiKey'))
            for field in ('name', 'description', 'owner', 'product'):
                if body.get(field):
                    a[field] = body[field]
            a['PendingActivation'] = False
            return self.account_dto(a)
        if method == 'DELETE' and path == '':
            a = self.state['accounts'].get(body.get('apiKey'))
            if a is None or not a['PendingActivation']:
                return False
            del self.state['accounts'][a['api_key']]
            return True
        if method == 'GET' and path == 'ResetPrivateKey':
            a = self.account(query.get('api_key'))
            a['api_key_private'] = uuid.uuid4().hex
            return self.account_dto(a)
        if method == 'GET' and path == 'GetAllStorageAccounts':
            return [self.account_dto(a) for a in self.state['accounts'].values()]
        if method == 'GET' and path == 'GetStorageAccountsByProduct':
            products = {p.strip().lower() for p in (query.get('products') or '').split(',') if p.strip()}
            if not products:
                raise Fault(INVALID_PRODUCT, 'The product id is required.')
            return [self.account_dto(a) for a in self.state['accounts'].values() if a['product'].lower() in products]
        raise Fault(GENERIC, 'No such operation')

    # --- Bucket.svc ---
    def bucket_call(self, method, parts, query, body):
        if method == 'GET' and len(parts) == 1:
            a = self.signed({'api_key': parts[0]}, query.get('sig'))
            return [{'name': n, 'description': b['description'], 'date_created': wcf_date(b['created'])}
                    for n, b in sorted(a['buckets'].items())]
        if len(parts) != 2:
            raise Fault(GENERIC, 'No such operation')
        key, name = parts
        if method == 'PUT':
            values = {'api_key': key, 'bucket': name}
            if body.get('description') is not None:
                values['description'] = body['description']
            a = self.signed(values, body.get('sig'))
            if not name or re.search(r'[\\/:*?"<>|\x00-\x1f]', name):
                raise Fault(BAD_BUCKET_NAME, 'The bucket name must be a valid folder name.')
            if name in a['buckets']:
                raise Fault(BUCKET_EXISTS, 'The bucket already exists')
            b = a['buckets'][name] = {'description': body.get('description') or '', 'created': time.time(), 'contents': {}}
            return {'name': name, 'description': b['description'], 'date_created': wcf_date(b['created'])}
        if method == 'DELETE':
            a = self.signed({'api_key': key, 'bucket': name}, body.get('sig'))
            self.bucket(a, name)
            del a['buckets'][name]
            return None
        raise Fault(GENERIC, 'No such operation')

    # --- Content.svc ---
    def content_dto(self, key, bucket, name, c):
        return {'key': name, 'mime': c['mime'], 'length': c['length'], 'dateCreated': wcf_date(c['created']),
                'dateModified': wcf_date(c['modified']), 'status': c['status'],
                'downloadUrl': '%sdownload.ashx?api_key=%s&bucket=%s&key=%s' % (self.base, quote(key), quote(bucket), quote(name))}

    def content_call(self, method, parts, query, body):
        if parts and parts[0] in ('Info', 'UploadEnd') and method == 'POST' and len(parts) == 3:
            key, bucket = parts[1], parts[2]
            values = {'api_key': key, 'bucket': bucket, 'key': body.get('key')}
            if parts[0] == 'Info':
                values['mime'] = body.get('mime')
            else:
                values['length'] = None if body.get('length') is None else str(body['length'])
            if any(v is None for v in values.values()):
                raise Fault(MISSING, 'A parameter is missing')
            a = self.signed(values, body.get('sig'))
            b = self.bucket(a, bucket)
            if parts[0] == 'Info':
                upload = {'key': body['key'], 'mime': body['mime'], 'bucket': bucket, 'api_key': key}
                upload['sig'] = signature(upload, a['api_key_private'])
                url = '%supload.ashx?%s' % (self.base, '&'.join('%s=%s' % (k, quote(v, '')) for k, v in upload.items()))
                return {'url': url, 'method': 'PUT', 'header': [], 'body': [], 'filename': body['key'], 'contentType': body['mime']}
            c = b['contents'].get(body['key'])
            if c is None or c['length'] != int(body['length']):
                raise Fault(UPLOAD_INCOMPLETE, 'The upload is incomplete')
            return None
        if method == 'GET' and len(parts) == 2:
            key, bucket = parts
            values = {'api_key': key, 'bucket': bucket, 'offset': query.get('offset') or '0', 'maxResult': query.get('maxResult') or '0'}
            b = self.bucket(self.signed(values, query.get('sig')), bucket)
            offset, most = int(values['offset']), int(values['maxResult'])
            names = sorted(b['contents'])
            page = names[offset:offset + most]
            return {'contents': [self.content_dto(key, bucket, n, b['contents'][n]) for n in page],
                    'total': len(names), 'offset': offset, 'maxResult': most}
        if method in ('DELETE', 'PUT') and len(parts) == 3:
            key, bucket, name = parts
            a = self.signed({'api_key': key, 'bucket': bucket, 'key': name}, query.get('sig'))
            c = self.content(self.bucket(a, bucket), name)
            if method == 'DELETE':
                if c['status'] == 'REMOVED':
                    raise Fault(CONTENT_UNAVAILABLE, 'The content is already removed')
                c['status'] = 'REMOVED'
            else:
                if c['status'] != 'REMOVED':
                    raise Fault(CONTENT_UNAVAILABLE, 'The content is not removed')
                c['status'] = 'UNLOCKED'
            c['modified'] = time.time()
            return None
        raise Fault(GENERIC, 'No such operation')

    # --- upload.ashx and download.ashx ---
    def upload(self, query, data):
        values = {k: query.get(k) for k in ('key', 'mime', 'bucket', 'api_key')}
        if any(v is None for v in values.values()):
            raise Fault(MISSING, 'A parameter is missing')
        a = self.signed(values, query.get('sig'))
        b = self.bucket(a, values['bucket'])
        path = self.blob(values['api_key'], values['bucket'], values['key'])
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, 'wb') as f:
            f.write(data)
        now = time.time()
        old = b['contents'].get(values['key'])
        b['contents'][values['key']] = {'mime': values['mime'], 'length': len(data), 'status': 'UNLOCKED',
                                        'created': old['created'] if old else now, 'modified': now}

    def download(self, query):
        values = {k: query.get(k) for k in ('api_key', 'key', 'bucket', 'expire')}
        if any(v is None for v in values.values()):
            raise Fault(MISSING, 'A parameter is missing')
        a = self.signed(values, query.get('sig'))
        try:
            expire = datetime.datetime.strptime(values['expire'], '%m/%d/%Y %I:%M:%S %p')
        except ValueError:
            raise Fault(URL_EXPIRED, 'The url has expired')
        if expire <= datetime.datetime.utcnow():
            raise Fault(URL_EXPIRED, 'The url has expired')
        c = self.bucket(a, values['bucket'])['contents'].get(values['key'])
        if c is None or c['status'] == 'REMOVED':
            raise Fault(CONTENT_UNAVAILABLE, 'The content is unavailable')
        with open(self.blob(values['api_key'], values['bucket'], values['key']), 'rb') as f:
            return f.read()


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *args):
        pass

    def reply(self, status, data=b'', content_type='application/json; charset=utf-8', headers=()):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def read_body(self):
        if self.headers.get('Transfer-Encoding', '').lower() == 'chunked':
            data = b''
            while True:
                size = int(self.rfile.readline().split(b';')[0], 16)
                chunk = self.rfile.read(size + 2)[:size]
                if size == 0:
                    return data
                data += chunk
        length = int(self.headers.get('Content-Length') or 0)
        return self.rfile.read(length) if length else b''

    def handle_any(self):
        server = self.server
        url = urlsplit(self.path)
        path = unquote(url.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        data = self.read_body()
        try:
            if path.startswith(('/config/', '/tracking/', '/package/', '/OnlineConfigService.svc/')):
                return self.other_services(path, url.query, query, data)
            storage = server.storage
            with storage.lock:
                try:
                    result = self.storage_call(storage, path, query, data)
                finally:
                    storage.save()
            if isinstance(result, bytes):
                return self.reply(200, result, 'application/octet-stream')
            return self.reply(200, b'' if result is None else to_json(result))
        except Fault as fault:
            self.reply(500, to_json(fault.body))
        except Exception as error:
            self.reply(500, to_json(Fault(UNEXPECTED, 'Unexpected error occurred! %s' % error, False).body))

    def storage_call(self, storage, path, query, data):
        storage.base = 'http://%s/' % self.headers.get('Host')
        service, _, rest = path.lstrip('/').partition('/')
        if service == 'upload.ashx' and self.command == 'PUT':
            return storage.upload(query, data)
        if service == 'download.ashx' and self.command == 'GET':
            return storage.download(query)
        body = self.wrapped_body(data)
        if service == 'Account.svc':
            result = storage.account_call(self.command, rest, query, body, self.headers)
        elif service == 'Bucket.svc':
            result = storage.bucket_call(self.command, [p for p in rest.split('/') if p], query, body)
        elif service == 'Content.svc':
            result = storage.content_call(self.command, [p for p in rest.split('/') if p], query, body)
        else:
            raise Fault(GENERIC, 'No such service')
        return None if result is None else {self.operation(service, rest): result}

    @staticmethod
    def wrapped_body(data):
        """The body parameters: JSON, or XML where the contract sets no RequestFormat. Mono's client
        sends a lone XML body parameter bare, not wrapped in an element named by the operation."""
        if not data.strip():
            return {}
        if data.lstrip().startswith(b'<'):
            root = ElementTree.fromstring(data)
            body = {child.tag.split('}')[-1]: child.text or '' for child in root} if len(root) else root.text
        else:
            body = json.loads(data.decode('utf-8'))
        if isinstance(body, dict):
            return body
        return {'sig': body}  # UnsubscribeBucket, whose only body parameter is sig

    def operation(self, service, rest):
        """The name of the wrapped result, <Operation>Result, as WCF writes it."""
        first = rest.split('/')[0]
        names = {('Account.svc', 'POST'): 'RequestAccount', ('Account.svc', 'PUT'): 'ConfirmAccount',
                 ('Account.svc', 'DELETE'): 'DeleteTemporaryAccount', ('Bucket.svc', 'GET'): 'ListBuckets',
                 ('Bucket.svc', 'PUT'): 'SANSubscribeBucket', ('Content.svc', 'GET'): 'GetContents',
                 ('Content.svc', 'POST'): 'GetUploadInformation'}
        if service == 'Account.svc' and self.command == 'GET':
            return first + 'Result'
        return names[(service, self.command)] + 'Result'

    def other_services(self, path, raw_query, query, data):
        update = self.server.load('update.json')
        if self.client_address[0] in update.get('blocked', []):
            return self.reply(403, b'Forbidden', 'text/plain')
        if path == '/config/get':
            config = update.get('config', {})
            keys = parse_qs(raw_query).get('key', [])
            unknown = [k for k in keys if k not in config]
            if unknown:
                entries = [{'Key': 'ack', 'Value': 'Unknown key: %s' % ', '.join(unknown)}]
            else:
                entries = [{'Key': k, 'Value': config[k]} for k in keys]
            return self.reply(200, to_json(entries))
        if path == '/config/now':
            return self.reply(200, datetime.datetime.utcnow().strftime('%Y-%m-%dT%H:%M:%SZ').encode(), 'text/plain')
        if path == '/tracking/post' and self.command == 'POST':
            entry = json.loads(data.decode('utf-8'))
            with self.server.storage.lock, open(os.path.join(self.server.folder, 'tracking.jsonl'), 'a') as f:
                f.write(json.dumps(entry) + '\n')
            return self.reply(200, b'true', 'text/plain')
        if path == '/package/get':
            return self.reply(200, to_json(update.get('packages', {}).get(query.get('q'), [])))
        if path == '/OnlineConfigService.svc/GetOnlineConfig':
            entry = self.server.load('onlineconfig.json').get(query.get('onlineConfigID'))
            if entry is None:
                return self.reply(580, b'', 'text/plain', [('Set-Cookie', 'qresult=UnknownOnlineConfigID; path=/')])
            if entry.get('token') is not None and self.headers.get('UBI-Token') != entry['token']:
                return self.reply(401, b'Unauthorized', 'text/plain')
            return self.reply(200, to_json(entry.get('parameters', [])))
        return self.reply(404, b'Not found', 'text/plain')

    do_GET = do_PUT = do_POST = do_DELETE = handle_any


class Server(ThreadingHTTPServer):
    daemon_threads = True

    def load(self, name):
        path = os.path.join(self.folder, name)
        if not os.path.exists(path):
            return {}
        with open(path) as f:
            return json.load(f)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--data', required=True)
    parser.add_argument('--token', help='the Ubi-token (base64) that admin account calls must carry')
    parser.add_argument('--account', action='append', default=[], help='KEY:PRIVATE:PRODUCT, a confirmed account')
    parser.add_argument('--bucket', action='append', default=[], help='KEY:NAME, a bucket of that account')
    args = parser.parse_args()
    os.makedirs(args.data, exist_ok=True)
    server = Server(('127.0.0.1', args.port), Handler)
    server.folder = args.data
    server.storage = Storage(args.data, args.token, args.account, args.bucket)
    print('listening on http://127.0.0.1:%d/' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
