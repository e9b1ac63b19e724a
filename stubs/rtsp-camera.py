# The RTSP stand-in camera: a GStreamer RTSP server playing a 320x240 test picture (5 frames a
# second, JPEG over RTP) on rtsp://127.0.0.1:<port>/live, with basic auth when a user and password
# are given. Usage: /usr/bin/python3 rtsp-camera.py <port> [user password] (Debian's python3-gi,
# gir1.2-gst-rtsp-server-1.0, gstreamer1.0-plugins-base, gstreamer1.0-plugins-good).
import sys
import gi
gi.require_version("Gst", "1.0")
gi.require_version("GstRtspServer", "1.0")
from gi.repository import GLib, Gst, GstRtspServer

PIPELINE = ("( videotestsrc is-live=1 ! video/x-raw,width=320,height=240,framerate=5/1"
	" ! videoconvert ! video/x-raw,format=I420 ! jpegenc ! rtpjpegpay name=pay0 pt=26 )")

Gst.init(None)
port = sys.argv[1]
server = GstRtspServer.RTSPServer(address="127.0.0.1", service=port)
factory = GstRtspServer.RTSPMediaFactory()
factory.set_launch(PIPELINE)
if len(sys.argv) > 3:
	auth = GstRtspServer.RTSPAuth()
	token = GstRtspServer.RTSPToken()
	token.set_string(GstRtspServer.RTSP_TOKEN_MEDIA_FACTORY_ROLE, "user")
	auth.add_basic(GstRtspServer.RTSPAuth.make_basic(sys.argv[2], sys.argv[3]), token)
	server.set_auth(auth)
	permissions = GstRtspServer.RTSPPermissions()
	permissions.add_role_from_structure(Gst.Structure.new_from_string(
		"user, media.factory.access=(boolean)true, media.factory.construct=(boolean)true"))
	factory.set_permissions(permissions)
server.get_mount_points().add_factory("/live", factory)
if server.attach(None) == 0:
	sys.exit("cannot listen on 127.0.0.1:" + port)
print("RTSP stand-in camera on rtsp://127.0.0.1:%s/live" % port, flush=True)
GLib.MainLoop().run()
