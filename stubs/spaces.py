"""Local stand-in for the two servers that SpacesService talks to, for tests and the example.

It replaces the product's presign backend and the S3-style storage (DigitalOcean Spaces in
production): moto's S3 server holds one bucket, and a Flask app answers the presign endpoint
with a presigned POST for that bucket.

    python3 stubs/spaces.py [S3_PORT] [PRESIGN_PORT]

Storage is then http://127.0.0.1:S3_PORT/files/ and the presign endpoint
http://127.0.0.1:PRESIGN_PORT/.
"""
import sys

import boto3
from flask import Flask, jsonify, request
from moto.server import ThreadedMotoServer

BUCKET = "files"
S3_PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 9000
PRESIGN_PORT = int(sys.argv[2]) if len(sys.argv) > 2 else 9001

ThreadedMotoServer(ip_address="127.0.0.1", port=S3_PORT).start()
s3 = boto3.client("s3", endpoint_url=f"http://127.0.0.1:{S3_PORT}", region_name="us-east-1",
                  aws_access_key_id="stub", aws_secret_access_key="stub")
s3.create_bucket(Bucket=BUCKET)

app = Flask(__name__)


@app.post("/")
def presign():
    body = request.get_json(silent=True) or {}
    if not body.get("fileName") or not body.get("sessionId"):
        return jsonify(message="fileName and sessionId are required"), 400
    key = body["sessionId"] + "/" + body["fileName"]
    return jsonify(s3.generate_presigned_post(BUCKET, key, Conditions=[{"acl": "public-read"}]))


if __name__ == "__main__":
    app.run(host="127.0.0.1", port=PRESIGN_PORT)
