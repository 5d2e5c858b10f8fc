// socket.io 1.x server for the RTN tests: listens on 127.0.0.1 (port from argv, 0 = any),
// prints "listening <port>", and to each client that connects with a jwt_token query sends one
// "notification" event every 100 ms until the client acknowledges it with "msg-received", then
// prints "ack <hash> <userId>".
var http = require('http');
var server = http.createServer();
var io = require('socket.io')(server);

io.on('connection', function (socket) {
  var token = socket.handshake.query.jwt_token;
  var timer = setInterval(function () {
    socket.emit('notification', { data: { text: 'hello ' + token }, userId: '42', hash: 'h1' });
  }, 100);
  socket.on('msg-received', function (ack) {
    clearInterval(timer);
    var parsed = typeof ack === 'string' ? JSON.parse(ack) : ack;
    console.log('ack ' + parsed.hash + ' ' + parsed.userId);
  });
  socket.on('disconnect', function () { clearInterval(timer); });
});

server.listen(Number(process.argv[2] || 0), '127.0.0.1', function () {
  console.log('listening ' + server.address().port);
});

process.stdin.on('end', function () { process.exit(0); });
process.stdin.resume();
