# Writes test.tdms byte by byte from the TDMS file format (little-endian, version 4713):
# three segments; contiguous raw data, a segment without metadata holding two chunks, and an interleaved one.
import struct
from datetime import datetime, timezone

META, NEW_OBJ_LIST, RAW, INTERLEAVED = 1 << 1, 1 << 2, 1 << 3, 1 << 5
I16, I32, DOUBLE, FLOAT, STRING, TIMESTAMP = 2, 3, 10, 9, 0x20, 0x44
FORMATS = {I16: '<h', I32: '<i', DOUBLE: '<d', FLOAT: '<f'}


def string(s):
    b = s.encode('utf-8')
    return struct.pack('<I', len(b)) + b


def timestamp(dt):
    seconds = (dt - datetime(1904, 1, 1, tzinfo=timezone.utc)).total_seconds()
    whole = int(seconds // 1)
    return struct.pack('<QQ', int((seconds - whole) * 2 ** 64), whole)


def prop(name, value):
    if isinstance(value, str):
        return string(name) + struct.pack('<I', STRING) + string(value)
    if isinstance(value, datetime):
        return string(name) + struct.pack('<I', TIMESTAMP) + timestamp(value)
    return string(name) + struct.pack('<Id', DOUBLE, value)


def obj(path, index, props):
    # index: None = no raw data, 0 = same as previous segment, (type, count) = new raw data index
    b = string(path)
    if index is None:
        b += struct.pack('<I', 0xFFFFFFFF)
    elif index == 0:
        b += struct.pack('<I', 0)
    else:
        b += struct.pack('<IIIQ', 20, index[0], 1, index[1])
    b += struct.pack('<I', len(props)) + b''.join(prop(k, v) for k, v in props)
    return b


def segment(toc, objects, raw):
    meta = struct.pack('<I', len(objects)) + b''.join(objects) if toc & META else b''
    return b'TDSm' + struct.pack('<IIQQ', toc, 4713, len(meta) + len(raw), len(meta)) + meta + raw


def values(t, vals):
    return b''.join(struct.pack(FORMATS[t], v) for v in vals)


start = datetime(2021, 3, 4, 12, 30, 15, 500000, tzinfo=timezone.utc)
speed = [i * 0.5 for i in range(20)]
temperature = [20.0 + i * 0.25 for i in range(15)]
counter = list(range(15))
rpm = [1000 + 100 * i for i in range(5)]

# Segment 1: metadata of all objects, 5 values per channel
seg1 = segment(META | NEW_OBJ_LIST | RAW, [
    obj('/', None, [('title', 'Test data'), ('author', 'make_tdms.py')]),
    obj("/'Measurements'", None, [('description', 'Test group')]),
    obj("/'Measurements'/'Speed'", (DOUBLE, 5), [('wf_start_time', start), ('wf_increment', 0.01), ('wf_start_offset', 0.0), ('unit_string', 'km/h')]),
    obj("/'Measurements'/'Temperature'", (FLOAT, 5), [('wf_start_time', start), ('wf_increment', 0.1), ('wf_start_offset', 0.0), ('unit_string', 'degC')]),
    obj("/'Measurements'/'Counter'", (I32, 5), [('unit_string', '')]),
], values(DOUBLE, speed[0:5]) + values(FLOAT, temperature[0:5]) + values(I32, counter[0:5]))

# Segment 2: no metadata (same objects), two chunks of 5 values per channel
seg2 = segment(RAW, [], b''.join(
    values(DOUBLE, speed[k:k + 5]) + values(FLOAT, temperature[k:k + 5]) + values(I32, counter[k:k + 5]) for k in (5, 10)))

# Segment 3: new object list with Speed (same index as before) and a new group/channel, interleaved
seg3 = segment(META | NEW_OBJ_LIST | RAW | INTERLEAVED, [
    obj("/'Measurements'/'Speed'", 0, []),
    obj("/'Engine'", None, []),
    obj("/'Engine'/'RPM'", (I16, 5), [('wf_start_time', start), ('wf_increment', 0.02), ('wf_start_offset', 0.0), ('unit_string', '1/min')]),
], b''.join(struct.pack('<dh', s, r) for s, r in zip(speed[15:20], rpm)))

with open('test.tdms', 'wb') as f:
    f.write(seg1 + seg2 + seg3)
