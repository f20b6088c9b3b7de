/*
 * Searches for starting values of a set of parameters by trying combinations of candidate values
 * and keeping the one with the smallest sum of squared residuals. The constructor wraps each
 * setter through the LinearOptimizer and marks the positions it reports as linear; those positions
 * are never varied. guess walks the inputs depth first, sets each non-linear parameter to each
 * candidate and scores every complete combination with the error calculator, which it starts
 * before the walk and stops after it. Inputs are matched to parameters by position.
 */
namespace GaltaVan.Util.StdMath.Optimizer
{
    using System;
    using System.Collections;

    public partial class Guesser
    {
        ParameterSetter[] initialParameters;

        ErrorCalculator errorCalculator;

        /// <summary>
        /// Value chosen for each parameter position on the current path of the walk; copied into
        /// bestGuessVector whenever a combination beats the best so far.
        /// </summary>
        double[] currentGuessVector;
        double[] bestGuessVector;
        double bestGuessEval;
        bool[] isInputLinear;

        /// <summary>
        /// ParameterSetters which describe only the linear parameters
        /// </summary>
        ParameterSetter[] guessLinearParameters;
        double[] guessLinearParameterVector;

        /// <summary>
        /// parameterSetters and the Input array later passed to guess must use the same positions,
        /// since isInputLinear, currentGuessVector and initialParameters are all indexed by input
        /// position.
        /// </summary>
        public Guesser(LinearOptimizer linearOptimizer, ParameterSetter[] parameterSetters)
        {
            initialParameters = new ParameterSetter[parameterSetters.Length];
            for(int i = 0; i < parameterSetters.Length; i++)
                initialParameters[i] = linearOptimizer.wrapParameter(parameterSetters[i]);
            errorCalculator = new LinearErrorCalculator(this, linearOptimizer);

            isInputLinear = new bool[initialParameters.Length];
            ArrayList linearParameters = new ArrayList();
            for (int i = 0; i < initialParameters.Length; i++)
            {
                ParameterSetter setter = initialParameters[i];
                if(linearOptimizer.isLinear(setter))
                {
                    linearParameters.Add(setter);
                    isInputLinear[i] = true;
                }
            }

            // Only the linear setters, in their original order, are kept for the error
            // calculator's Evaluate call.
            guessLinearParameters = (ParameterSetter[]) ArrayUtilities.toArray(linearParameters, typeof(ParameterSetter));
            guessLinearParameterVector = new double[guessLinearParameters.Length];

            currentGuessVector = new double[initialParameters.Length];
        }

        #region ErrorCalculator interface

        interface ErrorCalculator
        {
            void start();
            void stop();
            double calculateSqError();
        }

        /// <summary>
        /// Scores a combination from evalArray, which is sized to the number of equations in the
        /// optimizer's non-linear equation set.
        /// </summary>
        class LinearErrorCalculator : ErrorCalculator
        {
            Guesser owner;
            LinearOptimizer optimizer;

            double[] evalArray;

            /// <param name="optimizer">Must have the Linearity set.</param>
            internal LinearErrorCalculator(Guesser owner, LinearOptimizer optimizer)
            {
                this.owner = owner;
                this.optimizer = optimizer;
                NonLinearEquationSet eqSet = optimizer.getNonLinearEquationSet();
                int length = eqSet.getNumEquations();
                
                evalArray = new double[length];
            }

            /// <summary>
            /// Registers evalArray with the optimizer; calculateSqError reads the array after
            /// Evaluate, so start must come before any scoring and stop after the last.
            /// </summary>
            public void start()
            {
                optimizer.addEvaluationArray(evalArray);
            }

            public void stop()
            {
                optimizer.removeEvaluationArray(evalArray);
            }

            /// <summary>
            /// Example: if the array holds 1, -2 and 0.5 after Evaluate, the result is 1 + 4 + 0.25
            /// = 5.25.
            /// </summary>
            public double calculateSqError()
            {
                optimizer.Evaluate(owner.guessLinearParameters, owner.guessLinearParameterVector, owner.guessLinearParameters.Length);

                double sqerror = 0;
                for(int i = 0; i < evalArray.Length; i++)
                {
                    double e = evalArray[i];
                    sqerror += e*e;
                }

                return sqerror;
            }
        }

        #endregion

        #region Input types

        public abstract class Input
        {}

        /// <summary>
        /// Marks a linear parameter which linear parameters doesn't have to be varied.
        /// </summary>
        /// <remarks>
        /// It is not necessary to add the linear parameters to the Guesser, since they are included implicitly.
        /// </remarks>
        public class LinearParameterInput
        {}
        
        /// <summary>
        /// A single fixed value: its position gets exactly one branch in the walk.
        /// </summary>
        public class Guess : Input
        {
            internal double value;
            public Guess(double value)
            {
                this.value = value;
            }
        }

        public abstract class Range : Input
        {
            protected internal double min;
            protected internal double max;
            protected internal int nSamples;
            protected internal double step;
            protected internal abstract double getSample(int number);

            protected Range(double min, double max) : this(min, max, 10)
            {}

            protected Range(double min, double max, int nSamples)
            {
                this.min = min;
                this.max = max;
                this.nSamples = nSamples;

                // Spacing that makes the first sample min and the last max: min 0, max 9 and the
                // default 10 samples give step 1 and the samples 0 through 9.
                step = (max-min)/(nSamples-1);
            }
        }

        public class LinearRange : Range
        {
            public LinearRange(double min, double max) : base(min, max)
            {}

            public LinearRange(double min, double max, int nSamples) : base(min, max, nSamples)
            {}

            protected internal override double getSample(int number)
            {
                return min + step * number;
            }
        }

        /// <summary>
        /// Use an exponential range when the optimum compensation current is assumed to be high (e.g. > 10-5)
        /// </summary>
        /// <remarks>
        /// The range is sampled evenly in the natural log domain of the absolute values of min and max;
        /// all samples are negated if min or max is negative.
        /// </remarks>
        public class ExponentialRange : Range
        {
            bool isNegative;

            /// <summary>
            /// Min and max become natural logs before the base class computes step. For min 1e-6,
            /// max 1e-2 and 5 samples, step is ln(10^4) / 4 = ln 10, so the samples are 1e-6, 1e-5,
            /// 1e-4, 1e-3 and 1e-2.
            /// </summary>
            public ExponentialRange(double min, double max) : base(Math.Log(Math.Abs(min)), Math.Log(Math.Abs(max)))
            {
                if(min < 0 || max < 0)
                    isNegative = true;
            }

            public ExponentialRange(double min, double max, int nSamples) : base(Math.Log(Math.Abs(min)), Math.Log(Math.Abs(max)), nSamples)
            {
                if(min < 0 || max < 0)
                    isNegative = true;
            }

            protected internal override double getSample(int number)
            {
                double logvalue = min + step * number;
                double val = Math.Exp(logvalue);
                if(!isNegative)
                    return val;
                else
                    return -val;
            }
        }


        #endregion

        /// <summary>
        /// Depth-first enumeration where pos is the input position being filled. The number of
        /// scorings is the product of nSamples over the Range inputs at non-linear positions, so
        /// Ranges of 10 and 5 samples give 50 error calculations.
        /// </summary>
        void varyGuess(Input[] inputs, int pos)
        {
            // All positions are filled, so this combination is scored. The comparison is strict:
            // on a tie the earlier combination stays best, and a NaN error never becomes best.
            if(pos >= inputs.Length)
            {
                double sqerror = errorCalculator.calculateSqError();
                if(sqerror < bestGuessEval)
                {
                    bestGuessEval = sqerror;
                    for(int i = 0; i < bestGuessVector.Length; i++)
                        bestGuessVector[i] = currentGuessVector[i];
                }

                return;
            }

            // Linear positions get no value here; only the recursion moves on.
            if (isInputLinear[pos])
            {
                varyGuess(inputs, pos + 1);

                return;
            }

            Input guessInput = inputs[pos];
            if(guessInput is Guesser.Range)
            {
                Guesser.Range guessRange = (Guesser.Range) guessInput;

                for(int i = 0; i < guessRange.nSamples; i++)
                {
                    double value = guessRange.getSample(i);
                    currentGuessVector[pos] = value;
                    // The parameter is set before recursing so that every deeper level and the
                    // final Evaluate see this value.
                    initialParameters[pos].Set(value);
                    varyGuess(inputs, pos + 1);
                }
            }
            else if(guessInput is Guess)
            {
                double value = ((Guess) guessInput).value;
                initialParameters[pos].Set(value);
                currentGuessVector[pos] = value;
                varyGuess(inputs, pos + 1);
            }
            else
            {
                // Any other Input, or null, leaves the parameter and its currentGuessVector entry
                // as they were.
                varyGuess(inputs, pos + 1);
            }
        }

        /// <summary>
        /// Each call starts from a fresh best vector and an infinite best error, so results of
        /// earlier calls do not carry over; if no combination scores below infinity, the returned
        /// vector stays all zeros.
        /// </summary>
        public double[] guess(Input[] inputs)
        {
            bestGuessVector = new double[inputs.Length];
            bestGuessEval = double.PositiveInfinity;

            errorCalculator.start();
            varyGuess(inputs, 0);
            errorCalculator.stop();

            return bestGuessVector;
        }
    }
}
