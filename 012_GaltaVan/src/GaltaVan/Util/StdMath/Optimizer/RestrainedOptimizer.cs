/*
 * Drives a LinearOptimizer's iterations while keeping every Restraint's outsideness at or below
 * zero. optimize sets a start guess and calls iterate repeatedly: active restraints become tangent
 * planes that make one parameter follow the others, the iterator steps the remaining free
 * parameters, and the step is traced back to where it first crosses an inactive restraint, which
 * then becomes active. After each step the planes are dropped and violated restraints are pushed
 * back by Newton corner steps, each violated restraint paired with its own parameter. Parameters
 * are set through BroadcastingParameters so tangent planes follow changes at once, and scratch
 * arrays, the matrix pool and the hit record are reused across calls.
 */
using System;
using System.Collections;
using System.Threading;
using GaltaVan.Util.Event;

namespace GaltaVan.Util.StdMath.Optimizer
{

	/// <summary> Optimizer that keeps the parameters inside a set of restraints, by
	/// maintaining an active set of restraints and pushing the parameters back
	/// inside when they leave the allowed region.
	/// </summary>
	public class RestrainedOptimizer : EventMulticaster
	{
		/// <summary>
		/// Push results: no parameter moves a violated restraint or the tries ran out; a corrective
		/// step was applied but not confirmed inside; or nothing was found outside, or the extended
		/// step landed inside.
		/// </summary>
		private const int PUSH_FAILURE = 0;
		private const int PUSH_SUCCESS = 1;
		private const int PUSH_INSIDE = 2;
		private ParameterSetter[] initialParameters;
		private Restraint[] restraints;
		private ParameterIterator parameterIterator;
		/// <summary>
		/// Holds a BroadcastingParameter for every parameter, all free; derived active sets drop
		/// one parameter per applied restraint.
		/// </summary>
		private ActiveSet rootActiveSet;
		/// <summary>
		/// Together with the inactive list this partitions the restraints: all start inactive,
		/// activateRestraint moves one across and clearActiveRestraints moves them all back.
		/// </summary>
		private Restraint[] activeRestraints;
		private int nActiveRestraints;
		private Restraint[] inactiveRestraints;
		private int nInactiveRestraints;
		/// <summary>
		/// Parallel to pushParameters: entry i is a violated restraint and the distinct parameter
		/// chosen to push it, so no more than nParameters entries are filled before a push fails.
		/// </summary>
		private Restraint[] violatedRestraints;
		private BroadcastingParameter[] pushParameters;
		private int nViolatedRestraints;
		/// <summary>
		/// Per free parameter, the derivative of the restraint last examined by
		/// findBiggestRelativeDifferential, zero where it has no effect; calculateTangentPlane
		/// reads it, so it must follow that call directly.
		/// </summary>
		private double[] lastRestraintDiff;
		/// <summary>
		/// Scratch input for TangentPlaneSetter, which copies it, so the next plane may overwrite
		/// it.
		/// </summary>
		private double[] tmpPlaneConstants;
		private BroadcastingParameter[] tmpPlaneParameters;
		private double[] tmpStateVector;
		private double[] tmpOrigin;
		private double[] tmpStepVector;
		/// <summary>
		/// Indexed by violated-restraint row; nViolatedRestraints cannot exceed nParameters, so
		/// this size suffices.
		/// </summary>
		private double[] tmpRestraintEvals;
		/// <summary>
		/// Entry size is a preallocated size×size matrix for each size from 0 to nParameters;
		/// getTmpSquareMatrix hands out the same instance every time.
		/// </summary>
		private double[][][] squareMatrixPool;
		private HitRestraint tmpHitRestraint = new HitRestraint();
		/// <summary>
		/// Flat list of pairs: each even position holds a TangentPlaneSetter, the following odd
		/// position the source parameter it subscribed to.
		/// </summary>
		private ArrayList tangentSubscriptions = new ArrayList();

		public RestrainedOptimizer(LinearOptimizer linearOptimizer, ParameterSetter[] parameters, Restraint[] restraints)
		{
			this.restraints = restraints;
			initialParameters = new ParameterSetter[parameters.Length];
			rootActiveSet = new ActiveSet();
			rootActiveSet.freeParameterSetters = new BroadcastingParameter[parameters.Length];
			int nParameters = parameters.Length;
			int nRestraints = restraints.Length;
			rootActiveSet.nParameters = nParameters;
			lastRestraintDiff = new double[nParameters];
			tmpPlaneConstants = new double[nParameters];
			tmpPlaneParameters = new BroadcastingParameter[nParameters];
			tmpStateVector = new double[nParameters];
			tmpOrigin = new double[nParameters];
			tmpStepVector = new double[nParameters];
			tmpRestraintEvals = new double[nParameters];
			violatedRestraints = new Restraint[nRestraints];
			pushParameters = new BroadcastingParameter[nRestraints];
			for (int i = 0; i < parameters.Length; i++)
			{
				ParameterSetter wrapped = linearOptimizer.wrapParameter(parameters[i]);
				initialParameters[i] = wrapped;
				// Wrapping in a BroadcastingParameter means setting the parameter both reaches the
				// wrapped setter and notifies any tangent plane built on it.
				BroadcastingParameter broadcaster = new BroadcastingParameter(wrapped);
				rootActiveSet.freeParameterSetters[i] = broadcaster;
			}
			initialParameters = parameters;
			activeRestraints = new Restraint[nRestraints];
			inactiveRestraints = new Restraint[nRestraints];
			// All restraints begin inactive; none is applied until a traced step crosses it.
			for (int i = 0; i < nRestraints; i++)
			{
				inactiveRestraints[i] = restraints[i];
			}
			nInactiveRestraints = nRestraints;
			parameterIterator = linearOptimizer;
			// nParameters + 1 entries, so a matrix exists for any count of violated restraints
			// from 0 to nParameters.
			squareMatrixPool = new double[nParameters + 1][][];
			for (int size = 0; size <= nParameters; size++)
			{
				squareMatrixPool[size] = MatrixUtilities.createPrimitiveMatrix(size, size);
			}
		}

		public RestrainedOptimizer(LinearOptimizer linearOptimizer, ParameterSetter[] parameters)
			: this(linearOptimizer, parameters, new Restraint[0])
		{
		}

		public RestrainedOptimizer(LinearOptimizer linearOptimizer, ArrayList parameters)
			: this(linearOptimizer, (ParameterSetter[])ArrayUtilities.toArray(parameters, typeof(ParameterSetter)), new Restraint[0])
		{
		}

		public void addListener(OptimizerListener listener)
		{
			lock (this)
			{
				base.addListener(listener);
			}
		}

		/// <summary>
		/// True only when no restraint has positive outsideness; exactly 0 counts as inside, and an
		/// empty restraint list is always inside.
		/// </summary>
		private bool checkRestraints()
		{
			for (int i = 0; i < restraints.Length; i++)
			{
				Restraint restraint = restraints[i];
				if (restraint.isOutside())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Central difference of the restraint in one parameter. The step is parameter·factor, or
		/// factor itself at 0, e.g. 100 with 1e-7 gives 1e-5. Relative mode returns the unscaled
		/// change, comparing parameters of different magnitude by the effect of the same relative
		/// nudge; otherwise it divides by 2·delta. The setter broadcasts, so tangent planes follow
		/// each nudge.
		/// </summary>
		private double calculateDiff(Restraint restraint, ParameterSetter setter, double parameter, double factor, bool relative)
		{
			double delta;
			if (parameter == 0)
			{
				delta = factor;
			}
			else
			{
				delta = parameter * factor;
			}
			setter.Set(parameter + delta);
			double evalHigh = restraint.getOutsideness();
			setter.Set(parameter - delta);
			double evalLow = restraint.getOutsideness();
			// Restores the original value so the probe leaves the state as it found it.
			setter.Set(parameter);
			if (relative)
			{
				return evalHigh - evalLow;
			}
			return (evalHigh - evalLow) / (2 * delta);
		}

		/// <summary>
		/// Ranks free parameters by absolute relative difference, keeping the first on ties, and
		/// fills lastRestraintDiff with the derivative or 0. Returns −1 when no parameter changes
		/// the restraint or the set has no parameters.
		/// </summary>
		private int findBiggestRelativeDifferential(Restraint restraint, ActiveSet activeSet, double factor)
		{
			double biggest = 0;
			int indexBiggest = -1;
			for (int i = 0; i < activeSet.nParameters; i++)
			{
				BroadcastingParameter setter = activeSet.freeParameterSetters[i];
				double value = setter.Value;
				double relativeDiff = Math.Abs(calculateDiff(restraint, setter, value, factor, true));
				if (relativeDiff != 0)
				{
					lastRestraintDiff[i] = calculateDiff(restraint, setter, value, factor, false);
					if (relativeDiff > biggest)
					{
						biggest = relativeDiff;
						indexBiggest = i;
					}
				}
				else
				{
					lastRestraintDiff[i] = 0;
				}
			}
			return indexBiggest;
		}

		private int findBiggestRelativeDifferential(Restraint restraint, ActiveSet activeSet)
		{
			// Tries factors 1e-7, 1e-4 and 0.1, widening the probe only while every difference
			// comes out zero.
			double factor = 1e-07;
			for (int i = 0; i < 3; i++)
			{
				int index = findBiggestRelativeDifferential(restraint, activeSet, factor);
				if (index >= 0)
				{
					return index;
				}
				factor *= 1000;
			}
			return -1;
		}

		/// <summary>
		/// Solves the linearised restraint for the chosen parameter. The other parameters get
		/// coefficients -otherDiff/diff, and offset holds the chosen value minus their current
		/// weighted sum.
		/// </summary>
		private TangentPlaneSetter calculateTangentPlane(Restraint restraint, ActiveSet activeSet, int indexParameter)
		{
			double offset = activeSet.freeParameterSetters[indexParameter].Value;
			double diff = lastRestraintDiff[indexParameter];
			double ooDiff = 1 / diff;
			int nPlaneParameters = 0;
			for (int i = 0; i < activeSet.nParameters; i++)
			{
				if (i != indexParameter)
				{
					double otherDiff = lastRestraintDiff[i];
					// Parameters with no effect on the restraint stay out of the plane and keep
					// moving independently.
					if (otherDiff != 0)
					{
						// Example: derivatives 2 and 4 at x0=1, x1=3 with x0 chosen give constant
						// −2 and offset 1−3·(−2)=7, so x0 = 7 − 2·x1, which is 1 at x1=3 and keeps
						// 2·dx0 + 4·dx1 = 0. diff is nonzero because the chosen index had a
						// nonzero difference.
						double constant = -otherDiff * ooDiff;
						tmpPlaneConstants[nPlaneParameters] = constant;
						tmpPlaneParameters[nPlaneParameters] = activeSet.freeParameterSetters[i];
						nPlaneParameters++;
						offset -= activeSet.freeParameterSetters[i].Value * constant;
					}
				}
			}
			// Creating the plane subscribes it to its sources and immediately sets the chosen
			// parameter onto the plane.
			TangentPlaneSetter tangentPlane = new TangentPlaneSetter(this, activeSet.freeParameterSetters[indexParameter], tmpPlaneParameters, tmpPlaneConstants, offset, nPlaneParameters);
			// One pair per source subscription, so releaseTangentPlanes can undo each.
			for (int i = 0; i < nPlaneParameters; i++)
			{
				tangentSubscriptions.Add(tangentPlane);
				tangentSubscriptions.Add(tmpPlaneParameters[i]);
			}
			return tangentPlane;
		}

		private void releaseTangentPlanes()
		{
			// Unsubscribes each recorded plane from its source; the planes stop driving their
			// parameters but the values they last set remain.
			for (int i = 0; i < tangentSubscriptions.Count; i += 2)
			{
				((BroadcastingParameter)tangentSubscriptions[i + 1]).removeSubscriber((TangentPlaneSetter)tangentSubscriptions[i]);
			}
			tangentSubscriptions.Clear();
		}

		private ActiveSet applyRestraint(Restraint restraint, ActiveSet activeSet)
		{
			// A null set from an earlier restraint propagates, so one restraint with no usable
			// parameter makes the whole chain null.
			if (activeSet == null)
			{
				return null;
			}
			int indexParameter = findBiggestRelativeDifferential(restraint, activeSet);
			if (indexParameter < 0)
			{
				return null;
			}
			// The returned plane is not kept here; it lives on through its subscriptions until
			// released.
			calculateTangentPlane(restraint, activeSet, indexParameter);
			// Later restraints are linearised over the remaining free parameters only, so each
			// applied restraint consumes one parameter and their order matters.
			return new ActiveSet(activeSet, indexParameter);
		}

		private ActiveSet applyRestraints(Restraint[] restraints, int nRestraints)
		{
			// Drops earlier planes first so stale subscriptions don't keep moving parameters while
			// new planes are built.
			releaseTangentPlanes();
			ActiveSet activeSet = rootActiveSet;
			for (int i = 0; i < nRestraints; i++)
			{
				activeSet = applyRestraint(restraints[i], activeSet);
			}
			return activeSet;
		}

		private void guess(double[] guessVector)
		{
			for (int i = 0; i < rootActiveSet.nParameters; i++)
			{
				// Goes through the broadcasters, so the wrapped setters receive the guess too;
				// guessVector needs at least nParameters entries.
				rootActiveSet.freeParameterSetters[i].Set(guessVector[i]);
			}
		}

		private double[][] getTmpSquareMatrix(int size)
		{
			return squareMatrixPool[size];
		}

		/// <summary>
		/// Smallest meaningful change of a parameter: 1e-7 of its magnitude, or 1e-7 absolute at
		/// zero, e.g. 50 gives 5e-6.
		/// </summary>
		private double getParameterErrorQuanta(BroadcastingParameter parameter)
		{
			double value = parameter.Value;
			if (value == 0)
			{
				return 1e-07;
			}
			return Math.Abs(value * 1e-07);
		}

		private double[] calculateCornerStep()
		{
			// Row is a violated restraint, column its push parameter, so the matrix is square; it
			// comes from the shared pool and is overwritten by each call.
			double[][] jacobian = getTmpSquareMatrix(nViolatedRestraints);
			double[] rhs = new double[nViolatedRestraints];
			for (int col = 0; col < nViolatedRestraints; col++)
			{
				BroadcastingParameter parameter = pushParameters[col];
				double value = parameter.Value;
				// Same relative central difference as calculateDiff, measuring every violated
				// restraint against one push parameter per column; the value is restored
				// afterwards.
				double delta = value == 0 ? 1e-07 : value * 1e-07;
				parameter.Set(value + delta);
				for (int row = 0; row < nViolatedRestraints; row++)
				{
					tmpRestraintEvals[row] = violatedRestraints[row].getOutsideness();
				}
				parameter.Set(value - delta);
				for (int row = 0; row < nViolatedRestraints; row++)
				{
					double evalLow = violatedRestraints[row].getOutsideness();
					double evalHigh = tmpRestraintEvals[row];
					double derivative = (evalHigh - evalLow) / (2 * delta);
					jacobian[row][col] = derivative;
				}
				parameter.Set(value);
			}
			// Solving J·step = −outsideness is one Newton step toward every violated restraint
			// lying on its boundary at once. Example: x²+t²−1 with x=0, t=2 gives outsideness 3,
			// derivative 4, step −0.75, so t=1.25 and the next push starts from outsideness
			// 0.5625.
			for (int row = 0; row < nViolatedRestraints; row++)
			{
				rhs[row] = -violatedRestraints[row].getOutsideness();
			}
			double[] step = new double[nViolatedRestraints];
			MatrixUtilities.getThreadInstance().solve(jacobian, rhs, step);
			return step;
		}

		private bool extendVector(double[] origin, double[] vector)
		{
			// Nothing to extend when the step already landed inside.
			if (checkRestraints())
			{
				return true;
			}
			// Takes the largest extra fraction that moves no component by more than its
			// parameter's quanta, taken at the post-step value; a zero component gives ∞·0 = NaN,
			// which fails the test and is skipped. Example: component −0.75 on a parameter now at
			// 1.25 gives quanta 1.25e-7 and extension about 1.67e-7.
			double extension = Double.PositiveInfinity;
			for (int i = 0; i < nViolatedRestraints; i++)
			{
				double quanta = getParameterErrorQuanta(pushParameters[i]);
				double absComponent = Math.Abs(vector[i]);
				if (extension * absComponent > quanta)
				{
					extension = quanta / absComponent;
				}
			}
			// Stretching the step slightly past the Newton point moves a restraint that landed on
			// 0 just inside; false is returned anyway, leaving the check to the next push.
			double factor = 1 + extension;
			for (int i = 0; i < nViolatedRestraints; i++)
			{
				BroadcastingParameter parameter = pushParameters[i];
				parameter.Set(origin[i] + vector[i] * factor);
			}
			return false;
		}

		private int singlePushStateUsingRestraints(bool tryExtension)
		{
			// Starts with all parameters free and drops each chosen push parameter, so every
			// violated restraint gets a different parameter.
			ActiveSet activeSet = rootActiveSet;
			nViolatedRestraints = 0;
			for (int i = 0; i < restraints.Length; i++)
			{
				Restraint restraint = restraints[i];
				bool alreadyViolated = false;
				// Skips a restraint object already paired, which only arises if the restraints
				// array holds it twice.
				for (int j = 0; j < nViolatedRestraints; j++)
				{
					if (violatedRestraints[j] == restraint)
					{
						alreadyViolated = true;
					}
				}
				if (!alreadyViolated && restraint.isOutside())
				{
					int indexParameter = findBiggestRelativeDifferential(restraint, activeSet);
					// A violated restraint that no remaining parameter affects cannot be pushed.
					if (indexParameter < 0)
					{
						return PUSH_FAILURE;
					}
					violatedRestraints[nViolatedRestraints] = restraint;
					pushParameters[nViolatedRestraints] = activeSet.freeParameterSetters[indexParameter];
					nViolatedRestraints++;
					activeSet = new ActiveSet(activeSet, indexParameter);
				}
			}
			if (nViolatedRestraints == 0)
			{
				return PUSH_INSIDE;
			}
			double[] step = calculateCornerStep();
			double[] pushOrigin = new double[nViolatedRestraints];
			// Records the start point before applying the step, since extendVector scales the step
			// from there.
			for (int i = 0; i < nViolatedRestraints; i++)
			{
				BroadcastingParameter parameter = pushParameters[i];
				pushOrigin[i] = parameter.Value;
				parameter.Set(pushOrigin[i] + step[i]);
			}
			// Without extension a step is reported as success, not inside, even if it landed
			// inside; the next pass decides.
			if (tryExtension && extendVector(pushOrigin, step))
			{
				return PUSH_INSIDE;
			}
			return PUSH_SUCCESS;
		}

		/// <summary>
		/// Up to 20 passes. With nearIsEnough no extension is tried, so only a pass that finds
		/// nothing violated returns inside; otherwise the extension may end it early. Failure comes
		/// at once from a pass or after the 20th pass.
		/// </summary>
		private int pushInside(bool nearIsEnough)
		{
			int maxTries = 20;
			do
			{
				int result = singlePushStateUsingRestraints(!nearIsEnough);
				if (result == PUSH_INSIDE)
				{
					return PUSH_INSIDE;
				}
				if (result == PUSH_FAILURE)
				{
					return PUSH_FAILURE;
				}
			}
			while (--maxTries > 0);
			return PUSH_FAILURE;
		}

		private void notifyListeners(double[] stateVector)
		{
			// The state is copied only when someone listens, since the scratch vector is
			// overwritten by the next step.
			if (numListeners() == 0)
			{
				return;
			}
			double[] state = (double[])stateVector.Clone();
			callListeners(state);
		}

		/// <summary>
		/// The iterator sees only the free setters; dependent parameters follow through their
		/// tangent planes as it sets them, and the values read afterwards are taken as the new
		/// point.
		/// </summary>
		private ParameterIteratorResponse step(ActiveSet activeSet)
		{
			int nParameters = activeSet.nParameters;
			BroadcastingParameter[] setters = activeSet.freeParameterSetters;
			for (int i = 0; i < nParameters; i++)
			{
				tmpStateVector[i] = setters[i].Value;
			}
			notifyListeners(tmpStateVector);
			return parameterIterator.iterate(setters, tmpStateVector, nParameters);
		}

		/// <summary>
		/// Returns every active restraint to the inactive list, drops the planes and pushes inside
		/// with extension; the push result is ignored.
		/// </summary>
		private void clearActiveRestraints()
		{
			for (int i = 0; i < nActiveRestraints; i++)
			{
				inactiveRestraints[nInactiveRestraints++] = activeRestraints[i];
			}
			nActiveRestraints = 0;
			releaseTangentPlanes();
			pushInside(false);
		}

		/// <summary>
		/// The line-search resolution is a fixed 1e-7 of the step fraction; the arguments don't
		/// change it.
		/// </summary>
		private double calculateVectorQuanta(ActiveSet activeSet, double[] origin, double[] vector)
		{
			return 1e-07;
		}

		/// <summary>
		/// fraction 0 is the origin and 1 the full step; values go through the broadcasters, so
		/// tangent planes follow.
		/// </summary>
		private void setRelativeState(ActiveSet activeSet, double[] origin, double[] vector, double fraction)
		{
			for (int i = 0; i < activeSet.nParameters; i++)
			{
				double value = origin[i] + vector[i] * fraction;
				activeSet.freeParameterSetters[i].Set(value);
			}
		}

		/// <summary>
		/// Leaves the parameters at that point on the line.
		/// </summary>
		private double evalRelativeStateOutsideness(Restraint restraint, ActiveSet activeSet, double[] origin, double[] vector, double fraction)
		{
			setRelativeState(activeSet, origin, vector, fraction);
			return restraint.getOutsideness();
		}

		/// <summary>
		/// Finds where the restraint crosses 0 on [0, maxFraction], taking ≤ 0 as inside. Each pass
		/// checks fraction and fraction ± quanta; a sign change within one quanta narrows the
		/// bracket and stops, otherwise a Newton step clamped inside the bracket follows, for at
		/// most 20 passes. The inside end low is returned. Example: 2f−1 with quanta 1e-7 gives
		/// eval 0 at 0.5 and evalHigh 2e-7 &gt; 0, so 0.5 is returned.
		/// </summary>
		private double intersectRestraint(Restraint restraint, ActiveSet activeSet, double[] origin, double[] vector, double maxFraction, double fractionQuanta)
		{
			double low = 0;
			double high = maxFraction;
			double fraction = (high + low) * 0.5;
			int maxIterations = 20;
			do
			{
				double eval = evalRelativeStateOutsideness(restraint, activeSet, origin, vector, fraction);
				double evalHigh = evalRelativeStateOutsideness(restraint, activeSet, origin, vector, fraction + fractionQuanta);
				double evalLow = evalRelativeStateOutsideness(restraint, activeSet, origin, vector, fraction - fractionQuanta);
				if (eval > 0)
				{
					high = fraction;
					if (evalLow <= 0)
					{
						low = fraction - fractionQuanta;
						break;
					}
				}
				else
				{
					low = fraction;
					if (evalHigh > 0)
					{
						high = fraction + fractionQuanta;
						break;
					}
				}
				if (high - low <= fractionQuanta)
				{
					break;
				}
				double derivative = (evalHigh - evalLow) / (2 * fractionQuanta);
				if (derivative != 0)
				{
					// Clamping keeps the next probe at least one quanta inside the bracket.
					fraction -= eval / derivative;
					if (fraction < low + fractionQuanta)
					{
						fraction = low + fractionQuanta;
					}
					if (fraction > high - fractionQuanta)
					{
						fraction = high - fractionQuanta;
					}
				}
			}
			while (--maxIterations > 0);
			return low;
		}

		/// <summary>
		/// Walks the step from origin toward origin+vector. Each violated inactive restraint
		/// shrinks the fraction, and the walk repeats until a full pass finds everything inside,
		/// or the fraction reaches 0.
		/// Only the last restraint shrunk is reported. The returned object is shared, so it is
		/// overwritten by the next call.
		/// </summary>
		private HitRestraint traceLine(ActiveSet activeSet, double[] origin, double[] vector)
		{
			double fraction = 1;
			// fraction only shrinks, since each search is bounded by the current fraction.
			double quanta = calculateVectorQuanta(activeSet, origin, vector);
			int indexHit = -1;
			bool inside;
			do
			{
				inside = true;
				setRelativeState(activeSet, origin, vector, fraction);
				// Restraints later in the same pass are checked against the state the search last
				// set; the next pass re-sets the shrunk fraction and checks all of them again.
				for (int i = 0; i < nInactiveRestraints; i++)
				{
					Restraint restraint = inactiveRestraints[i];
					double outsideness = restraint.getOutsideness();
					if (outsideness > 0)
					{
						fraction = intersectRestraint(restraint, activeSet, origin, vector, fraction, quanta);
						// Only the index of the last restraint shrunk survives, and a hit is
						// reported even when a later pass finds everything inside.
						indexHit = i;
						inside = false;
					}
				}
			}
			while (!inside && fraction > 0);
			// Leaving the loop while outside means fraction reached 0, so the state is put there;
			// otherwise the last pass already set the final fraction.
			if (!inside)
			{
				setRelativeState(activeSet, origin, vector, fraction);
			}
			if (indexHit < 0)
			{
				return null;
			}
			tmpHitRestraint.indexRestraint = indexHit;
			tmpHitRestraint.fraction = fraction;
			return tmpHitRestraint;
		}

		private ParameterIteratorResponse stepUsingActiveRestraints()
		{
			// Conflict when an active restraint has no free parameter left to make dependent.
			ActiveSet activeSet = applyRestraints(activeRestraints, nActiveRestraints);
			if (activeSet == null)
			{
				return ParameterIteratorResponse.RESULT_RESTRAINTS_CONFLICT;
			}
			// Origin covers only free parameters; the step vector is the change the iterator made
			// to them.
			for (int i = 0; i < activeSet.nParameters; i++)
			{
				tmpOrigin[i] = activeSet.freeParameterSetters[i].Value;
			}
			ParameterIteratorResponse response = step(activeSet);
			for (int i = 0; i < activeSet.nParameters; i++)
			{
				tmpStepVector[i] = activeSet.freeParameterSetters[i].Value - tmpOrigin[i];
			}
			HitRestraint hit = traceLine(activeSet, tmpOrigin, tmpStepVector);
			// One restraint is activated per call; RESULT_RESTRAINT_ADDED makes iterate step again
			// with it applied.
			if (hit != null)
			{
				Restraint restraint = inactiveRestraints[hit.indexRestraint];
				activateRestraint(restraint);
				response = ParameterIteratorResponse.RESULT_RESTRAINT_ADDED;
			}
			// Planes are dropped before pushing, so the push works on independent parameters; it
			// uses no extension and its result is ignored.
			releaseTangentPlanes();
			pushInside(true);
			return response;
		}

		private ParameterIteratorResponse stepWithoutRestraints()
		{
			// A failed push overrides whatever the iterator reported.
			ParameterIteratorResponse response = step(rootActiveSet);
			int pushResult = pushInside(true);
			if (pushResult == PUSH_FAILURE)
			{
				return ParameterIteratorResponse.RESULT_FAILED;
			}
			return response;
		}

		private void activateRestraint(Restraint restraint)
		{
			// Appends to the active list and compacts the inactive one, removing every entry
			// identical to the restraint and keeping the order of the rest.
			activeRestraints[nActiveRestraints++] = restraint;
			int nRemaining = 0;
			for (int i = 0; i < nInactiveRestraints; i++)
			{
				if (inactiveRestraints[i] != restraint)
				{
					inactiveRestraints[nRemaining++] = inactiveRestraints[i];
				}
			}
			nInactiveRestraints = nRemaining;
		}

		private ParameterIteratorResponse iterate()
		{
			ParameterIteratorResponse response;
			// Steps repeat while each step adds a restraint, one restraint per loop.
			do
			{
				response = stepUsingActiveRestraints();
			}
			while (response == ParameterIteratorResponse.RESULT_RESTRAINT_ADDED);
			switch (response)
			{
				case ParameterIteratorResponse.RESULT_FAILED:
				case ParameterIteratorResponse.RESULT_DONE:
					// On done or failure the active restraints are all released and the state
					// pushed inside, so the next call starts with none active.
					if (nActiveRestraints > 0)
					{
						clearActiveRestraints();
					}
					break;
				case ParameterIteratorResponse.RESULT_RESTRAINTS_CONFLICT:
					// A conflict clears the active set and is reported as failure.
					clearActiveRestraints();
					return ParameterIteratorResponse.RESULT_FAILED;
			}
			return response;
		}

		public void optimize(double[] stateVector)
		{
			guess(stateVector);
			// At most 20·(nParameters+1) iterate calls, e.g. 80 for 3 parameters; only RESULT_DONE
			// stops early, a failure just leads to another call.
			for (int maxIterations = 20 * (rootActiveSet.nParameters + 1), i = 0; i < maxIterations; i++)
			{
				ParameterIteratorResponse response = iterate();
				if (response == ParameterIteratorResponse.RESULT_DONE)
				{
					break;
				}
			}
			// Final values are written back into the caller's array.
			for (int i = 0; i < rootActiveSet.nParameters; i++)
			{
				stateVector[i] = rootActiveSet.freeParameterSetters[i].Value;
			}
		}

		protected override object callListener(IEventListener listener, object e)
		{
			OptimizerListener optimizerListener = (OptimizerListener)listener;
			// Only state vectors are forwarded; other event objects are ignored.
			if (e is double[])
			{
				double[] state = (double[])e;
				optimizerListener.parameterState(state);
			}
			return null;
		}

		public static void main(string[] args)
		{
			try
			{
				// Demo: two parameters of the linear optimizer plus a third that sets TestFn's
				// ooTau, restrained so parameter0² + tau² ≤ 1, starting from (0, 0, 0.25), which
				// is inside since 0.0625 − 1 < 0.
				TestFn testFn = new TestFn();
				LinearOptimizer linearOptimizer = new LinearOptimizer(testFn);
				ParameterSetter setter0 = linearOptimizer.getParameterSetter(0);
				ParameterSetter setter1 = linearOptimizer.getParameterSetter(1);
				ParameterSetter tauSetter = testFn.setter;
				BroadcastingParameter parameter0 = new BroadcastingParameter(setter0);
				BroadcastingParameter parameter1 = new BroadcastingParameter(setter1);
				BroadcastingParameter tauParameter = new BroadcastingParameter(tauSetter);
				ParameterSetter[] parameters = new ParameterSetter[] { parameter0, parameter1, tauParameter };
				TestRestraint2 restraint = new TestRestraint2(parameter0, tauParameter);
				Restraint[] restraints = new Restraint[] { restraint };
				double[] stateVector = new double[] { 0, 0, 0.25 };
				RestrainedOptimizer optimizer = new RestrainedOptimizer(linearOptimizer, parameters, restraints);
				optimizer.optimize(stateVector);
				Console.WriteLine("gnuttie");
			}
			catch (ThreadInterruptedException ex)
			{
				Unexpected.exception(ex);
			}
		}

		/// <summary>Parameter that is kept on a tangent plane spanned by other parameters.</summary>
		private class TangentPlaneSetter : BroadcastingParameter, ParameterSubscriber
		{
			private RestrainedOptimizer owner;
			private int nSourceParameters;
			/// <summary>
			/// The value kept is offset + Σ plane[i]·source[i]; currentEval caches each product so
			/// a change in one source recomputes only its term before summing.
			/// </summary>
			private double offset;
			private BroadcastingParameter[] sourceParameters = new BroadcastingParameter[0];
			private double[] plane = new double[0];
			private double[] currentEval = new double[0];

			internal TangentPlaneSetter(RestrainedOptimizer owner)
				: base(null)
			{
				this.owner = owner;
			}

			internal TangentPlaneSetter(RestrainedOptimizer owner, ParameterSetter setter, BroadcastingParameter[] sourceParameters, double[] plane, double offset, int nSourceParameters)
				: base(null)
			{
				this.owner = owner;
				init(setter, sourceParameters, plane, offset, nSourceParameters);
			}

			/// <summary>
			/// Grows only and discards the old contents; init refills the arrays right after.
			/// </summary>
			private void reserve(int size)
			{
				if (size > sourceParameters.Length)
				{
					sourceParameters = new BroadcastingParameter[size];
					plane = new double[size];
					currentEval = new double[size];
				}
			}

			private void init(ParameterSetter setter, BroadcastingParameter[] sourceParameters, double[] plane, double offset, int nSourceParameters)
			{
				// Unsubscribes from any previous sources before the arrays are reused.
				Dispose();
				reserve(nSourceParameters);
				this.nSourceParameters = nSourceParameters;
				this.setter = setter;
				// Copies the inputs because callers pass scratch arrays that the next plane
				// overwrites.
				for (int i = 0; i < nSourceParameters; i++)
				{
					this.sourceParameters[i] = sourceParameters[i];
					this.plane[i] = plane[i];
				}
				this.offset = offset;
				// The subscription context is the source index, which onModification uses to find
				// its term.
				for (int i = 0; i < nSourceParameters; i++)
				{
					sourceParameters[i].addSubscriber(this, i);
				}
				double sum = offset;
				for (int i = 0; i < nSourceParameters; i++)
				{
					double eval = plane[i] * sourceParameters[i].Value;
					currentEval[i] = eval;
					sum += eval;
				}
				// Puts the dependent parameter onto the plane at once; the inherited Set forwards
				// to setter and notifies this plane's own subscribers.
				Set(sum);
			}

			/// <summary>
			/// Example: offset 7, plane −2, source moving to 4 gives a term of −8, so the dependent
			/// parameter is set to −1.
			/// </summary>
			public void onModification(int index)
			{
				currentEval[index] = sourceParameters[index].Value * plane[index];
				double sum = offset;
				for (int i = 0; i < nSourceParameters; i++)
				{
					sum += currentEval[i];
				}
				Set(sum);
			}

			private void Dispose()
			{
				for (int i = 0; i < nSourceParameters; i++)
				{
					sourceParameters[i].removeSubscriber(this);
				}
				nSourceParameters = 0;
			}
		}

		/// <summary>The parameters that are still free after applying the active restraints.</summary>
		private class ActiveSet
		{
			/// <summary>
			/// Count of valid entries; the array can be longer.
			/// </summary>
			internal int nParameters;
			internal BroadcastingParameter[] freeParameterSetters = new BroadcastingParameter[0];

			internal ActiveSet()
			{
			}

			internal ActiveSet(ActiveSet source, int indexExcludedParameter)
			{
				init(source, indexExcludedParameter);
			}

			private void reserve(int size)
			{
				if (size > freeParameterSetters.Length)
				{
					freeParameterSetters = new BroadcastingParameter[size];
				}
			}

			/// <summary>
			/// Copies the source's free parameters in order, skipping one index; e.g. [a, b, c]
			/// without index 1 gives [a, c].
			/// </summary>
			private void init(ActiveSet source, int indexExcludedParameter)
			{
				reserve(source.nParameters);
				nParameters = 0;
				for (int i = 0; i < source.nParameters; i++)
				{
					if (i != indexExcludedParameter)
					{
						freeParameterSetters[nParameters] = source.freeParameterSetters[i];
						nParameters++;
					}
				}
			}
		}

		private class HitRestraint
		{
			/// <summary>
			/// Index into inactiveRestraints as it stood during the trace, and the step fraction
			/// where the trace stopped.
			/// </summary>
			internal int indexRestraint;
			internal double fraction;

			public HitRestraint()
			{
			}
		}

		private class TestFn : LinearEquationSet
		{
			internal double ooTau;
			internal Setter setter;

			internal TestFn()
			{
				setter = new Setter(this);
			}

			public int getNumEquations()
			{
				return 10;
			}

			public int getEquationWidth()
			{
				return 2;
			}

			public void Update()
			{
			}

			/// <summary>
			/// Ten equations of width two with coefficients 1 and exp(−index·ooTau) and value
			/// exp(−index)+2, which weights 2 and 1 match exactly when ooTau is 1.
			/// </summary>
			public double getEquation(int index, double[] eval)
			{
				eval[0] = 1;
				eval[1] = Math.Exp(-index * ooTau);
				return Math.Exp(-index) + 2;
			}

			internal class Setter : ParameterSetter
			{
				private TestFn owner;

				internal Setter(TestFn owner)
				{
					this.owner = owner;
				}

				public void Set(double value)
				{
					// Writes ooTau directly, so the tau parameter changes the equations'
					// coefficients.
					owner.ooTau = value;
				}
			}
		}

		private class TestRestraint1 : Restraint
		{
			private TestFn testFn;

			private TestRestraint1(TestFn testFn)
			{
				this.testFn = testFn;
			}

			public override double getOutsideness()
			{
				// Positive, so outside, when |ooTau| > 0.5.
				return testFn.ooTau * testFn.ooTau - 0.25;
			}
		}

		private class TestRestraint2 : Restraint
		{
			private BroadcastingParameter parameter1;
			private BroadcastingParameter parameter2;

			internal TestRestraint2(BroadcastingParameter parameter1, BroadcastingParameter parameter2)
			{
				this.parameter1 = parameter1;
				this.parameter2 = parameter2;
			}

			public override double getOutsideness()
			{
				double value1 = parameter1.Value;
				double value2 = parameter2.Value;
				// Outside beyond the unit circle in (parameter1, parameter2), e.g. (0, 0.25) gives
				// −0.9375.
				return value1 * value1 + value2 * value2 - 1;
			}
		}
	}
}
