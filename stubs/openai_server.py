#!/usr/bin/env python3
"""Stand-in for the OpenAI API, not a language model: serves on 127.0.0.1, port from the first argument.
POST /v1/chat/completions streams, as the API does, a reply made from the conversation it received.
POST /v1/audio/transcriptions recognises the uploaded MP3 offline with sox and pocketsphinx."""
import email.parser, json, subprocess, sys, tempfile, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send(self, status, body):
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, status, message):
        self.send(status, json.dumps({"error": {"message": message, "type": "invalid_request_error"}}).encode())

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if self.headers.get("Authorization", "").removeprefix("Bearer").strip() == "":
            return self.error(401, "You didn't provide an API key.")
        if self.path == "/v1/chat/completions":
            self.chat(json.loads(body))
        elif self.path == "/v1/audio/transcriptions":
            self.transcribe(body)
        else:
            self.error(404, "Unknown path " + self.path)

    def chat(self, request):
        messages = request["messages"]
        words = ('You asked: "%s". This conversation holds %d messages.' % (messages[-1]["content"], len(messages))).split(" ")
        self.send_response(200)
        self.send_header("Content-Type", "text/event-stream")
        self.send_header("Connection", "close")
        self.end_headers()
        try:
            for i in range(0, len(words), 2):
                piece = " ".join(words[i:i + 2]) + (" " if i + 2 < len(words) else "")
                self.wfile.write(b"data: " + json.dumps({"choices": [{"delta": {"content": piece}}]}).encode() + b"\n\n")
                self.wfile.flush()
                time.sleep(0.3)
            self.wfile.write(b"data: [DONE]\n\n")
        except (BrokenPipeError, ConnectionResetError):
            pass
        self.close_connection = True

    def transcribe(self, body):
        form = email.parser.BytesParser().parsebytes(b"Content-Type: " + self.headers["Content-Type"].encode() + b"\r\n\r\n" + body)
        parts = {p.get_param("name", header="content-disposition"): p.get_payload(decode=True) for p in form.get_payload()}
        if not parts.get("file"):
            return self.error(400, "No file was uploaded.")
        with tempfile.TemporaryDirectory() as tmp:
            with open(tmp + "/in.mp3", "wb") as f:
                f.write(parts["file"])
            subprocess.run(["sox", tmp + "/in.mp3", "-r", "16000", "-c", "1", "-b", "16", tmp + "/in.wav"], check=True)
            out = subprocess.run(["pocketsphinx_continuous", "-infile", tmp + "/in.wav"], capture_output=True, text=True).stdout
        self.send(200, json.dumps({"text": " ".join(out.split())}).encode())


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
