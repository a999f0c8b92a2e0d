# Writes test_v73.mat the way MATLAB's "save -v7.3" stores variables: an HDF5 file behind a 512-byte
# user block that starts with the 128-byte MAT header; each variable is a dataset (a struct is a group)
# with a MATLAB_class attribute; an N-by-1 column vector is stored with HDF5 shape (1, N).
# Run with Debian's python3-h5py: /usr/bin/python3 make_h5.py
import h5py
import numpy as np

N = 10


def variable(parent, name, values, matlab_class):
    ds = parent.create_dataset(name, data=np.asarray(values).reshape(1, N))
    ds.attrs.create('MATLAB_class', np.bytes_(matlab_class))


with h5py.File('test_v73.mat', 'w', userblock_size=512, libver='earliest') as f:
    variable(f, 'time', [i * 0.25 for i in range(N)], 'double')
    variable(f, 'speed', [10.0 + i for i in range(N)], 'double')
    variable(f, 'rpm', np.array([1000 + 50 * i for i in range(N)], dtype=np.float32), 'single')
    variable(f, 'gear', np.array([1, 1, 2, 2, 3, 3, 4, 4, 5, 5], dtype=np.uint8), 'uint8')
    engine = f.create_group('engine')
    engine.attrs.create('MATLAB_class', np.bytes_('struct'))
    variable(engine, 'temp', [80.0 + i * 0.5 for i in range(N)], 'double')
    variable(engine, 'oil_pressure', [2.0 + i * 0.125 for i in range(N)], 'double')

text = b'MATLAB 7.3 MAT-file, Platform: GLNXA64, Created on: Mon Jan  1 00:00:00 2024 HDF5 schema 1.00 .'
header = text.ljust(116, b' ') + b' ' * 8 + b'\x00\x02' + b'IM'
with open('test_v73.mat', 'r+b') as f:
    f.write(header)
