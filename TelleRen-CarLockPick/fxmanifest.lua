fx_version 'cerulean'
game 'gta5'
version '1.0'

client_script 'Client.net.dll'
server_script 'Server.net.dll'
file 'settings.ini'
