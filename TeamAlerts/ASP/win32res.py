# Writes the compiled page's view text as a Win32 resource file (.res) holding one resource, type 0xEBB,
# id 101, where ReadStringResource looks for it. Usage: python3 win32res.py <view text> <out.res>
import struct, sys

def entry(type_id, name_id, data):
    header = struct.pack('<IIHHHHIHHII', len(data), 32, 0xFFFF, type_id, 0xFFFF, name_id, 0, 0x30, 0, 0, 0)
    return header + data + b'\0' * (-len(data) % 4)

data = open(sys.argv[1], 'rb').read()
open(sys.argv[2], 'wb').write(entry(0, 0, b'') + entry(0xEBB, 101, data))
