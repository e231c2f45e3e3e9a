"""Stand-in for the ventilation unit's controller: a Modbus TCP server on 127.0.0.1.

It holds 100 each of coils, discrete inputs, holding and input registers (addresses 0-99) and
answers reads and writes; a request past address 99 gets the device's exception 2.
Start values are given as arguments, e.g.:
    /usr/bin/python3 stubs/PLC/plc_device.py 1502 IR2=5 IR6=21 DI0=1 DI37=1
(CO coils, DI discrete inputs, HR holding registers, IR input registers). Needs Debian's
python3-pymodbus.
"""
import re
import sys

from pymodbus.datastore import (ModbusSequentialDataBlock, ModbusServerContext,
                                ModbusSlaveContext)
from pymodbus.server import StartTcpServer

SIZE = 100


def main(argv):
    port = int(argv[0])
    blocks = {name: [0] * SIZE for name in ("co", "di", "hr", "ir")}
    for arg in argv[1:]:
        match = re.fullmatch(r"(CO|DI|HR|IR)(\d+)=(\d+)", arg)
        if not match or int(match[2]) >= SIZE:
            sys.exit("bad start value: " + arg)
        blocks[match[1].lower()][int(match[2])] = int(match[3])
    slave = ModbusSlaveContext(zero_mode=True, **{
        name: ModbusSequentialDataBlock(0, values) for name, values in blocks.items()})
    print("controller stand-in on 127.0.0.1:%d" % port, flush=True)
    StartTcpServer(context=ModbusServerContext(slaves=slave, single=True),
                   address=("127.0.0.1", port))


if __name__ == "__main__":
    main(sys.argv[1:])
