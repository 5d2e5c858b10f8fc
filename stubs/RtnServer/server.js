// Stand-in for the backend's real-time notification server (not rebuilt here): a socket.io 1.x server on
// 127.0.0.1 (port from argv, 0 = any; prints "listening <port>") that players join with their JWT and
// notification channel. The backend stand-in hands it events over HTTP (POST /notify with channel, event,
// data and userId); each goes to the channel's sockets as { data, userId, hash } and is sent again every
// second until the socket acknowledges it with "msg-received" (then prints "ack <hash> <userId>").
var http = require('http');
var crypto = require('crypto');

var channels = {};

var server = http.createServer(function (request, response) {
  if (request.method !== 'POST' || request.url !== '/notify') {
    response.writeHead(404);
    response.end();
    return;
  }
  var body = '';
  request.on('data', function (chunk) { body += chunk; });
  request.on('end', function () {
    var notification;
    try {
      notification = JSON.parse(body);
    } catch (e) {
      response.writeHead(400);
      response.end();
      return;
    }
    var message = { data: notification.data, userId: String(notification.userId), hash: crypto.randomBytes(8).toString('hex') };
    var sockets = channels[notification.channel] || [];
    sockets.forEach(function (socket) {
      socket.emit(notification.event, message);
      socket.pending[message.hash] = setInterval(function () { socket.emit(notification.event, message); }, 1000);
    });
    response.writeHead(200, { 'Content-Type': 'application/json' });
    response.end(JSON.stringify({ delivered: sockets.length }));
  });
});

var io = require('socket.io')(server);

io.on('connection', function (socket) {
  var query = socket.handshake.query;
  if (!query.jwt_token || !query.channel) {
    socket.disconnect(true);
    return;
  }
  socket.pending = {};
  (channels[query.channel] = channels[query.channel] || []).push(socket);
  socket.on('msg-received', function (ack) {
    var parsed = typeof ack === 'string' ? JSON.parse(ack) : ack;
    clearInterval(socket.pending[parsed.hash]);
    delete socket.pending[parsed.hash];
    console.log('ack ' + parsed.hash + ' ' + parsed.userId);
  });
  socket.on('disconnect', function () {
    Object.keys(socket.pending).forEach(function (hash) { clearInterval(socket.pending[hash]); });
    channels[query.channel] = channels[query.channel].filter(function (other) { return other !== socket; });
  });
});

server.listen(Number(process.argv[2] || 0), '127.0.0.1', function () {
  console.log('listening ' + server.address().port);
});

// The process that started it holds stdin: when it ends, so does this server.
process.stdin.on('end', function () { process.exit(0); });
process.stdin.resume();
