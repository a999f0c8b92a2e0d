# Makes the small MAT level-5 test files of this folder with scipy: python3 make_mat.py
import numpy as np
import scipy.io as sio


def column(values, dtype=np.float64):
    return np.array(values, dtype=dtype).reshape(-1, 1)


def struct_array(fields, rows):
    # 1 x len(rows) structure array, fields in the given order.
    arr = np.empty((1, len(rows)), dtype=[(f, 'O') for f in fields])
    for i, row in enumerate(rows):
        for f, v in zip(fields, row):
            arr[0, i][f] = v
    return arr


# Default layout: a time vector and numeric signals at the top level.
sio.savemat('default.mat', {
    'Time': column([0.0, 0.1, 0.2, 0.3, 0.4]),
    'Speed': column([0.0, 10.0, 20.0, 30.0, 40.0]),
    'Torque': column([1.5, -2.5, 3.5, 0.0, 4.25], np.float32),
    'Gear': column([1, 1, 2, 2, 3], np.int16),
    'OffsetVideo': np.array([[2.0]]),
    'Comment': 'test run',
})

# dSPACE layout: rec.X holds the time vectors (5 fields, data at 2, raster at 4), rec.Y the
# signals (16 fields, name at 0, data at 2, raster at 4); a signal's time vector is the X entry
# with the same raster.
x_fields = ['Name', 'Type', 'Data', 'Unit', 'Raster']
y_fields = ['Name', 'Type', 'Data', 'Unit', 'Raster'] + ['F%02d' % i for i in range(5, 16)]
empty = np.zeros((0, 0))
X = struct_array(x_fields, [
    ['Time1', 'Time', np.array([[0.0, 0.01, 0.02, 0.03]]), 's', 'Fast'],
    ['Time2', 'Time', np.array([[0.0, 0.1, 0.2]]), 's', 'Slow'],
])
Y = struct_array(y_fields, [
    ['EngineSpeed', 'Signal', np.array([[800.0, 810.0, 820.0, 830.0]]), 'rpm', 'Fast'] + [empty] * 11,
    ['OilTemp', 'Signal', np.array([[90.0, 91.0, 92.0]], dtype=np.float32), 'degC', 'Slow'] + [empty] * 11,
    ['Throttle', 'Signal', np.array([[0.0, 25.0, 50.0, 75.0]]), '%', 'Fast'] + [empty] * 11,
])
rec = struct_array(['Description', 'X', 'Y'], [['test capture', X, Y]])
sio.savemat('dspace_rec.mat', {'rec': rec}, do_compression=True)

# DataLog layout: DataLog.Data is a structure array read as groups of three fields: the signal
# name as an n x 1 char column, its sample period and its values.
data = struct_array(['Name', 'Period', 'Values'], [
    [np.array(list('Pressure')), np.array([[0.5]]), column([1.0, 1.5, 2.0, 2.5])],
    [np.array(list('Counter')), np.array([[0.25]]), column([1, 2, 3, 4], np.int32)],
])
sio.savemat('datalog.mat', {'DataLog': struct_array(['Info', 'Data'], [['test log', data]])})
