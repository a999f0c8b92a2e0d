/*
 * Converts between a raw CAN payload and one DBC signal's scaled value, in both directions. Each
 * method first spreads the payload into an array with one byte per bit. Bits are numbered
 * 8*byte+bit for Intel and 8*byte+(7-bit) for Motorola. It then walks DbcSignalLength bits
 * starting at DbcSignalLsb, the signal's least significant bit in that numbering. Extract
 * assembles the raw integer, sign-extends it and applies gain and offset. Insert undoes the
 * scaling, writes the bits and packs them back into the same payload array. Motorola Lsb values
 * use the MSB-first index that ReadFile stores.
 */
namespace ALDAVEL.LIVE_Data
{
    public class CANSignalManipulation
    {
        public CANSignalManipulation()
        {
        }

        /// <summary>
        /// Returns raw*gain+offset as a float. All signal bits must fall inside
        /// 0..8*dataArray.Length-1 or indexing throws, and the length must be at most 64 to fit the
        /// ulong accumulator.
        /// </summary>
        public float ExtractSignalValueFromCANMessage(byte[] dataArray, DbcSignalModel signal)
        {
            float result = 0;

            int stopbit;

            int lstartbit = signal.DbcSignalLength;
            int startbit = signal.DbcSignalLsb;
            DbcSignalModel.Endian endian = signal.DbcSignalEndianness;
            DbcSignalModel.SignType sign_type = signal.DbcSignalSign;
            float gain = signal.DbcSignalGain;
            float offset = signal.DbcSignalOffset;

            byte[] dataArrayAllBit = new byte[dataArray.Length * 8];
            int k;
            ulong valuesigned = 0;

            // In Motorola order, bit j of byte i goes to index 8i+7-j and the walk runs downward,
            // so the signal continues into the high bits of earlier bytes. Example: Lsb 15, length
            // 12 reads indices 15..8 (all of byte 1), then 7..4 (the low nibble of byte 0), giving
            // (data[0]&0x0F)<<8 | data[1].
            if (endian == DbcSignalModel.Endian.Motorola)
            {
                for (int i = 0; i < dataArray.Length; i++)
                {
                    k = 8 * i + 7;
                    for (int j = 0; j < 8; j++)
                    {
                        dataArrayAllBit[k] = (byte)((dataArray[i] >> j) & 0x1);
                        k--;
                    }
                }
                stopbit = startbit - lstartbit + 1;
                int c = 0;
                for (int i = startbit; i >= stopbit; i--)
                {
                    valuesigned |= (ulong)dataArrayAllBit[i] << c;
                    c++;
                }

            }
            else
            {
                // In Intel order, bit j of byte i sits at index 8i+j and the walk runs upward. For
                // example, Lsb 4, length 8 takes the high nibble of byte 0 as value bits 0..3 and
                // the low nibble of byte 1 as bits 4..7.
                k = 0;
                for (int i = 0; i < dataArray.Length; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        dataArrayAllBit[k] = (byte)((dataArray[i] >> j) & 0x1);
                        k++;
                    }
                }
                stopbit = startbit - 1 + lstartbit;
                int c = 0;
                for (int i = startbit; i <= stopbit; i++)
                {
                    valuesigned |= (ulong)dataArrayAllBit[i] << c;
                    c++;
                }
            }

            if (sign_type == DbcSignalModel.SignType.Signed)
            {
                // Two's complement: if bit length-1 is set, bits length..63 are filled with ones
                // and the magnitude is ulong.MaxValue - v + 1. Example: length 8, raw 0xFE extends
                // to 0xFFFF...FE, MaxValue minus that is 1, plus 1 is 2, so the result is -2.
                ulong msbbit = valuesigned >> (lstartbit - 1) & (ulong)0x1;
                if (msbbit == 1)
                {
                    for (int i = lstartbit; i < 64; i++)
                    {
                        valuesigned |= (ulong)0x1 << i;
                    }

                    result = -1 * (float)(ulong.MaxValue - valuesigned + 1);

                }
                else
                {
                    result = valuesigned;
                }
            }
            else result = (float)valuesigned;

            result = result * gain + offset;
            return result;
        }

        public byte[] InsertSignalValueToCANMessage(byte[] dataArray, DbcSignalModel signal, float value)
        {
            int stopbit;
            int startbit = signal.DbcSignalLsb;
            int lstartbit = signal.DbcSignalLength;
            DbcSignalModel.Endian endian = signal.DbcSignalEndianness;
            float gain = signal.DbcSignalGain;
            float offset = signal.DbcSignalOffset;
            DbcSignalModel.SignType sign_type = signal.DbcSignalSign;
            ulong valuesigned = 0;

            // The float-to-ulong casts below drop the fraction toward zero, so with gain 1 and
            // offset 0, a value of 10.7 stores 10 and -2.7 stores -2.
            float actualvalue = (value - offset) / gain;

            if (sign_type == DbcSignalModel.SignType.Unsigned)
            {
                valuesigned = (ulong)actualvalue;
            }
            else
            {
                if (actualvalue >= 0)
                {
                    valuesigned = (ulong)actualvalue;
                }
                else
                {
                    // Forms 2^64-|a| as two's complement; only the low DbcSignalLength bits are
                    // written below, so -2 in an 8-bit signal lands as 0xFE.
                    valuesigned = ulong.MaxValue - ((ulong)(actualvalue * -1) - (ulong)1);
                }
            }

            byte[] dataArrayAllBit = new byte[dataArray.Length * 8];
            int k;

            // The current payload is expanded first, so only the signal's own bit positions are
            // overwritten and every other bit survives the repack into the caller's array, which
            // is also returned.
            if (endian == DbcSignalModel.Endian.Motorola)
            {
                for (int i = 0; i < dataArray.Length; i++)
                {
                    k = 8 * i + 7;
                    for (int j = 0; j < 8; j++)
                    {
                        dataArrayAllBit[k] = (byte)((dataArray[i] >> j) & 0x1);
                        k--;
                    }
                }
                stopbit = startbit - lstartbit + 1;
                int c = 0;
                for (int i = startbit; i >= stopbit; i--)
                {
                    dataArrayAllBit[i] = (byte)((valuesigned >> c) & (ulong)0x1);
                    c++;
                }
                for (int i = 0; i < dataArray.Length; i++)
                {
                    k = 8 * i + 7;
                    dataArray[i] = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        dataArray[i] |= (byte)(dataArrayAllBit[k] << j);
                        k--;
                    }
                }
            }
            else
            {

                k = 0;
                for (int i = 0; i < dataArray.Length; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        dataArrayAllBit[k] = (byte)((dataArray[i] >> j) & 0x1);
                        k++;
                    }
                }
                stopbit = startbit - 1 + lstartbit;
                int c = 0;
                for (int i = startbit; i <= stopbit; i++)
                {
                    dataArrayAllBit[i] = (byte)((valuesigned >> c) & (ulong)0x1);
                    c++;
                }
                k = 0;
                for (int i = 0; i < dataArray.Length; i++)
                {
                    dataArray[i] = 0;
                    for (int j = 0; j < 8; j++)
                    {
                        dataArray[i] |= (byte)(dataArrayAllBit[k] << j);
                        k++;
                    }
                }
            }
            return dataArray;
        }



    }
}
