#!/usr/bin/env bash
# Stand-in for the AWS DynamoDB service: starts dynalite in memory on 127.0.0.1:4567, creates the
# tables defined in src/Tables, runs the given command with AWS_ENDPOINT_URL_DYNAMODB pointing at
# it, and stops dynalite when the command ends. Run `npm ci` in this folder first.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
export AWS_ENDPOINT_URL_DYNAMODB=http://127.0.0.1:4567
"$here/node_modules/.bin/dynalite" --host 127.0.0.1 --port 4567 --createTableMs 0 > /dev/null &
trap "kill $!" EXIT
aws_local() {
    AWS_ACCESS_KEY_ID=local AWS_SECRET_ACCESS_KEY=local AWS_DEFAULT_REGION=us-west-2 \
        aws dynamodb "$@" --endpoint-url "$AWS_ENDPOINT_URL_DYNAMODB" > /dev/null
}
until aws_local list-tables 2> /dev/null; do sleep 0.2; done
for table in "$here"/../../src/Tables/*.json; do
    aws_local create-table --cli-input-json "file://$table"
done
"$@"
