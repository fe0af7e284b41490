#!/bin/sh
# Stands in for the deployment script that the setup puts in the target folder (the one that adds
# the solution to SharePoint): it appends its arguments to setup.log beside itself and prints them.
echo "$@" >> "$(dirname "$0")/setup.log"
echo "setup.bat $@"
