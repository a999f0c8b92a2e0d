/*
 * Exposes a list of samples to mXparser as a one-argument user function: the caller fills the list
 * with SetSignal or AddValue and sets the current position with setIndex, then mXparser hands the
 * argument to setParameterValue as an offset, and calculate returns the sample at position plus
 * offset.
 */
using org.mariuszgromada.math.mxparser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALDAVEL
{
    public class SignalFunction : FunctionExtension
    {
        List<double> signal;
        int index;
        int indexDifference;

        public SignalFunction()
        {
            signal = new List<double>();
        }

        public void SetSignal(double[] v)
        {
            signal.Clear();
            signal.AddRange(v);
        }

        public void AddValue(double v)
        {
            signal.Add(v);
        }

        public double calculate()
        {
            // Positions outside the list give NaN instead of throwing, e.g. index 0 with offset -1
            // gives -1, so NaN.
            int indexCalc = index + indexDifference;

            if ((indexCalc >= 0) && (indexCalc < signal.Count))
                return signal[indexCalc];
            else
                return double.NaN;
        }

        /// <summary>
        /// The copy gets the samples and index, while its indexDifference starts at 0.
        /// </summary>
        public FunctionExtension clone()
        {
            SignalFunction t = new SignalFunction();
            double[] tmpSig = new double[signal.Count()];
            for (int i = 0; i < signal.Count; i++)
                tmpSig[i] = signal[i];
            t.SetSignal(tmpSig);
            t.index = index;

            return t;
        }

        public string getParameterName(int parameterIndex)
        {
            if (parameterIndex == 0)
                return ("indexDifference");
            else
                return ("");
        }

        public int getParametersNumber()
        {
            return 1;
        }

        public void setParameterValue(int parameterIndex, double parameterValue)
        {
            // The cast truncates toward zero, so 1.7 gives offset 1 and -1.7 gives -1.
            if (parameterIndex == 0)
                indexDifference = (int)parameterValue;
        }

        public void setIndex(int index)
        {
            this.index = index;
        }
    }
}
