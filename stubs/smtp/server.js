// Stand-in for the mail server that HmsBackup reports to: an SMTP server on the npm package
// smtp-server that offers STARTTLS with cert.pem and key.pem from this folder, accepts any login
// and writes each message it receives to a file of its own in FOLDER.
// Usage: node server.js PORT FOLDER
const fs = require('fs');
const path = require('path');
const { SMTPServer } = require('smtp-server');

const [port, folder] = process.argv.slice(2);
fs.mkdirSync(folder, { recursive: true });
let received = 0;

const server = new SMTPServer({
    key: fs.readFileSync(path.join(__dirname, 'key.pem')),
    cert: fs.readFileSync(path.join(__dirname, 'cert.pem')),
    // Mono's TLS offers only signature algorithms that OpenSSL 3 refuses at its default level.
    ciphers: 'DEFAULT@SECLEVEL=0',
    onAuth(auth, session, callback)
    {
        callback(null, { user: auth.username });
    },
    onData(stream, session, callback)
    {
        received++;
        const file = fs.createWriteStream(path.join(folder, `${Date.now()}-${received}.eml`));
        stream.pipe(file);
        file.on('finish', () => callback());
    }
});
server.listen(Number(port), '127.0.0.1', () => console.log(`SMTP stand-in on 127.0.0.1:${port}, writing to ${folder}`));
