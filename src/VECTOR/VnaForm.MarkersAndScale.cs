/*
 * Handles the markers on each trace and the per-trace display scale of the form. Markers live in a
 * trace-by-marker grid. User actions move a marker by typed value or by sweep-point steps, and
 * SetMksInMainLoop later reads each active marker's value from the plotter data at its sweep index
 * and rebuilds its text with GenerateMkString and the formatting helpers. Scale settings are kept
 * in RefLevel, RefPosition and PointPerDivIdx, indexed by GetTraceMeasId of the trace's format and
 * by trace. The increment handlers change a value, clamp it with the Check methods, then redraw
 * and reload the scale menu.
 */
using System;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using FTD2XX_NET;

namespace VECTOR
{
	public partial class VnaForm : Form
	{
		/// <summary>
		/// Parses the number in txtParamEdit, multiplies it by coeff, and passes it through
		/// CheckMkFrequency into the selected marker's AbscissaValue. For example, text "2.5" with
		/// coeff 1000 stores CheckMkFrequency(2500). Always returns 0.
		/// </summary>
		private int SetMkFreq(double coeff)
		{
			string numStr = "";
			double inputValue = 0.0;
			double freq = 0.0;
			// TraceSelected counts from 1, while the marker grid is indexed from 0.
			int selectedTrace = this.TraceSelected - 1;
			int selMk = this.GetSelectedMarker(selectedTrace);
			// A negative result means the trace has no selected marker, so nothing changes and the
			// edit box keeps its focus state.
			if (selMk >= 0)
			{
				if (ExtractNumFromString(this.txtParamEdit.Text, out numStr))
				{
					try
					{
						inputValue = Convert.ToDouble(numStr);
						freq = inputValue * coeff;
					}
					catch (Exception)
					{
						// On a conversion failure the method leaves before the display refresh and
						// the focus change, so the marker keeps its old frequency.
						return 0;
					}
					this.markers[selectedTrace, selMk].AbscissaValue = this.CheckMkFrequency(freq);
				}
				// This runs even when no number could be extracted, so the shown frequency is
				// rewritten from the marker's current value.
				this.DisplaySelMarkerFreq();
				base.ActiveControl = this.txtParamEdit;
			}
			return 0;
		}

		/// <summary>
		/// Moves the selected marker by IncrCount sweep points and derives its frequency from
		/// FreqTable at the new index, scaled by 1E-06. For example, an entry of 145000000 gives
		/// 145.
		/// </summary>
		private int SetMkFreqIncr(IncrDirection IncrDir, double IncrCount)
		{
			int selectedTrace = this.TraceSelected - 1;
			int selMk = this.GetSelectedMarker(selectedTrace);
			if (selMk >= 0)
			{
				this.markers[selectedTrace, selMk].FreqVectorIdx.Incr(IncrDir, IncrCount);
				// Only the upper end is clamped here, to the last sweep point (SweepPointN - 1).
				// With 201 points the index stops at 200.
				if (this.markers[selectedTrace, selMk].FreqVectorIdx.UiVal > this.SweepPointN.UiVal - 1)
				{
					this.markers[selectedTrace, selMk].FreqVectorIdx.UiVal = this.SweepPointN.UiVal - 1;
				}
				this.markers[selectedTrace, selMk].AbscissaValue = Convert.ToDouble(this.FreqTable[this.markers[selectedTrace, selMk].FreqVectorIdx.UiVal]) * 1E-06;
				// Refreshes the marker frequency field after the move.
				this.LoadMkSelFreqCb(0);
			}
			return 0;
		}

		/// <summary>
		/// Steps the selected marker one sweep point up through SetMkFreqIncr.
		/// </summary>
		private int MkFreqUp(double coeff)
		{
			this.SetMkFreqIncr(IncrDirection.Up, 1.0);
			return 0;
		}

		/// <summary>
		/// Steps the selected marker one sweep point down through SetMkFreqIncr.
		/// </summary>
		private int MkFreqDown(double coeff)
		{
			this.SetMkFreqIncr(IncrDirection.Down, 1.0);
			return 0;
		}

		/// <summary>
		/// Moves the 1-based SelectedMarker to the next enabled marker of the selected trace,
		/// wrapping around, then loads the marker menu for it. The count limit stops the search
		/// after one full cycle. With four markers per trace, none enabled and a start at 2 going
		/// up, the loop visits 3, 4, 1, 2 and ends back on 2.
		/// </summary>
		private int MKnext(IncrDirection IncrDir, double IncrCount)
		{
			int selectedTrace = this.TraceSelected - 1;
			int count = 0;
			do
			{
				if (IncrDir == IncrDirection.Up)
				{
					this.SelectedMarker++;
				}
				else
				{
					this.SelectedMarker--;
				}
				// Wraps past either end. With four markers, 4 going up becomes 1 and 1 going down
				// becomes 4.
				if (this.SelectedMarker > MARKER_PER_TRACE)
				{
					this.SelectedMarker = 1;
				}
				if (this.SelectedMarker < 1)
				{
					this.SelectedMarker = MARKER_PER_TRACE;
				}
				count++;
			}
			while (!this.markers[selectedTrace, this.SelectedMarker - 1].Enabled && count < MARKER_PER_TRACE);
			this.LoadMkMenuCb(this.SelectedMarker);
			return 0;
		}

		private int MKnextUp(double coeff)
		{
			this.MKnext(IncrDirection.Up, 1.0);
			return 0;
		}

		private int MKnextDown(double coeff)
		{
			this.MKnext(IncrDirection.Down, 1.0);
			return 0;
		}

		/// <summary>
		/// Returns the table index for MkFreqHz. An exact match clears PointChanged. A frequency
		/// that falls strictly between two neighbouring entries returns the nearer one and sets
		/// PointChanged, with ties going to the upper entry. For table 100, 200: 150 gives index 1,
		/// and 140 gives index 0. A frequency below the first entry or above entry inSweepPoints -
		/// 1 returns -1 and leaves PointChanged unchanged. The search assumes the table ascends.
		/// </summary>
		private int FindMkIdx(uint MkFreqHz, uint[] inFreqTable, int inSweepPoints, ref bool PointChanged)
		{
			int result = -1;
			bool found = false;
			if (MkFreqHz == inFreqTable[0])
			{
				result = 0;
				found = true;
				PointChanged = false;
			}
			else
			{
				for (int i = 1; i < inSweepPoints && !found; i++)
				{
					if (MkFreqHz == inFreqTable[i])
					{
						found = true;
						PointChanged = false;
						result = i;
					}
					else if (MkFreqHz > inFreqTable[i - 1] && MkFreqHz < inFreqTable[i])
					{
						// The range test above makes both differences positive, so the unsigned
						// subtraction does not wrap.
						uint distBelow = MkFreqHz - inFreqTable[i - 1];
						uint distAbove = inFreqTable[i] - MkFreqHz;
						if (distAbove <= distBelow)
						{
							result = i;
						}
						else
						{
							result = i - 1;
						}
						found = true;
						PointChanged = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Applies the same abscissa unit to every marker slot of the trace, whether enabled or
		/// not.
		/// </summary>
		private void AssignTraceMkXlabel(int TraceIdx, string Xlabel)
		{
			for (int i = 0; i < MARKER_PER_TRACE; i++)
			{
				this.markers[TraceIdx, i].AbscissaUnit = Xlabel;
			}
		}

		/// <summary>
		/// Sets the ordinate unit and format type of every marker slot of the trace. FormatType
		/// decides which layout GenerateMkString uses.
		/// </summary>
		private void AssignTraceMkYlabel(int TraceIdx, string Ylabel, Marker.FormatTypeEnum FormatType)
		{
			for (int i = 0; i < MARKER_PER_TRACE; i++)
			{
				this.markers[TraceIdx, i].OrdinateUnit = Ylabel;
				this.markers[TraceIdx, i].FormatType = FormatType;
			}
		}

		/// <summary>
		/// Converts the marker frequency to Hz with freqDivisor, then picks the largest unit that
		/// keeps the value at or above 1. For example, 2450000000 Hz becomes 2.45 GHz and 950 Hz
		/// stays in Hz. No space separates number and unit.
		/// </summary>
		private static string FormatMkFreqString(double freq)
		{
			string result = "";
			double freqHz = freq * freqDivisor;
			double scaledFreq = freqHz;
			string unit = "MHz";
			if (freqHz >= 1000000000.0)
			{
				scaledFreq = freqHz * 1E-09;
				unit = "GHz";
			}
			else if (freqHz >= 1000000.0)
			{
				scaledFreq = freqHz * 1E-06;
				unit = "MHz";
			}
			else if (freqHz >= 1000.0)
			{
				scaledFreq = freqHz * 0.001;
				unit = "kHz";
			}
			else
			{
				scaledFreq = freqHz * 1.0;
				unit = "Hz";
			}
			result = scaledFreq.ToString(FREQ_FORMAT_MARKER);
			result += unit;
			return result;
		}

		/// <summary>
		/// Formats a measured value with AMPL_FORMAT_MARKER and appends the unit with no space
		/// between them.
		/// </summary>
		private static string FormatMkMeasString(double val, string UnitsVal)
		{
			return val.ToString(AMPL_FORMAT_MARKER) + UnitsVal;
		}

		/// <summary>
		/// Magnitude is the Euclidean norm. Phase comes from Atan2 in degrees, in the range -180 to
		/// 180.
		/// </summary>
		private void Cplx_to_Polar(BasicCplx v, ref double m, ref double p)
		{
			m = Math.Sqrt(v.Real * v.Real + v.Imag * v.Imag);
			p = Math.Atan2(v.Imag, v.Real) * 180.0 / Math.PI;
		}

		/// <summary>
		/// The sign of the reactance (Imag) chooses inductance or capacitance; zero reactance takes
		/// the inductive branch and gives 0 nH. The 1000 and 1000000 factors give nH and pF when
		/// freq is in MHz and the reactance is in ohms. For example, +50 Ω at 100 gives about 79.6
		/// nH, and -50 Ω at 100 gives about 31.8 pF.
		/// </summary>
		private void CalcolaRCL(BasicCplx v, double freq, ref double c, ref string mis)
		{
			c = 0.0;
			if (v.Imag >= 0.0)
			{
				c = 1000.0 * v.Imag / (2.0 * Math.PI * freq);
				mis = "nH";
			}
			else
			{
				c = -1000000.0 / (2.0 * Math.PI * freq * v.Imag);
				mis = "pF";
			}
		}

		/// <summary>
		/// Builds the text for one marker according to its FormatType. LOG_MAG, PHASE and SWR share
		/// one column layout: label, number, frequency and value. For any marker other than the
		/// first with DeltaEnable set, a D: column adds the absolute difference from marker 1 of
		/// the same trace. SMITH uses a shorter line and also fills the plotter marker's SmithInfo.
		/// Any other format type returns an empty string.
		/// </summary>
		private string GenerateMkString(int TraceIdx, int MkIdx)
		{
			string result = "";
			Marker marker = this.markers[TraceIdx, MkIdx];
			string mkLabel = "Mk";
			double delta = 0.0;
			if (this.markers[TraceIdx, MkIdx].Selected)
			{
				// The asterisk prefix marks the selected marker in the list.
				mkLabel = "*Mk";
			}
			Marker.FormatTypeEnum formatType = marker.FormatType;
			// LOG_MAG is handled by the final else-if/else pair below the switch. The switch
			// covers PHASE, SMITH and SWR.
			if (formatType != Marker.FormatTypeEnum.LOG_MAG)
			{
				switch (formatType)
				{
				case Marker.FormatTypeEnum.PHASE:
					if (this.markers[TraceIdx, MkIdx].DeltaEnable && MkIdx != 0)
					{
						// The delta is taken against marker index 0 and has no sign. For example,
						// -3.0 on marker 1 and -10.5 here gives D: 7.5.
						delta = Math.Abs(this.markers[TraceIdx, 0].OrdinateValue.Real - marker.OrdinateValue.Real);
						string[] parts = new string[]
						{
							mkLabel,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit),
							VnaForm.FormatMkMeasString(delta, marker.OrdinateUnit)
						};
						// PadLeft only widens a field to the given width and never truncates it. A
						// value longer than 11 or 8 characters shifts the following columns.
						result = string.Concat(new string[]
						{
							parts[0].PadLeft(3),
							parts[1],
							" ",
							parts[2].PadLeft(11),
							" ",
							parts[3].PadLeft(8),
							" D:",
							parts[4].PadLeft(8)
						});
					}
					else
					{
						string[] parts = new string[]
						{
							mkLabel,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							parts[0].PadLeft(3),
							parts[1],
							" ",
							parts[2].PadLeft(11),
							" ",
							parts[3].PadLeft(8)
						});
					}
					break;
				case Marker.FormatTypeEnum.SMITH:
				{
					// Converts the stored reflection value to an impedance with CalculateZ. Its
					// polar form and L or C equivalent feed the info text. The reflection
					// magnitude gives VSWR = (1 + |Γ|) / (1 - |Γ|) and return loss = -20·log10|Γ|;
					// for example, |Γ| = 0.5 gives VSWR 3 and RL about 6.02.
					BasicCplx z = CalculateZ(marker.OrdinateValue);
					string unit = "";
					double zMag = 0.0;
					double zPhase = 0.0;
					double lcValue = 0.0;
					double gammaMag = 0.0;
					double gammaPhase = 0.0;
					double vswr = 0.0;
					double returnLoss = 0.0;
					this.Cplx_to_Polar(z, ref zMag, ref zPhase);
					this.CalcolaRCL(z, marker.AbscissaValue, ref lcValue, ref unit);
					this.Cplx_to_Polar(marker.OrdinateValue, ref gammaMag, ref gammaPhase);
					// At |Γ| = 1 the division yields an infinite double, not an exception.
					// Likewise |Γ| = 0 gives an infinite return loss.
					vswr = (1.0 + gammaMag) / (1.0 - gammaMag);
					returnLoss = -20.0 * Math.Log10(gammaMag);
					string[] parts = new string[]
					{
						mkLabel,
						(MkIdx + 1).ToString(),
						marker.AbscissaValue.ToString(FREQ_FORMAT_MARKER),
						z.Real.ToString(AMPL_CPLX_RE_FORMAT)
					};
					result = string.Concat(new string[]
					{
						parts[0],
						parts[1],
						" ",
						parts[2],
						" ",
						parts[3],
						"Ω"
					});
					// In service mode the first marker gets the full info line (|Γ|, phase,
					// reactance, L/C, VSWR, RL). Every other case shows only L/C and the
					// reactance. The third section of "0.00;-0.00;0.00" makes a small negative
					// that rounds to zero print as 0.00 rather than -0.00.
					if (MkIdx == 0 && this.ServiceMode)
					{
						this.plotter1.markers[TraceIdx, MkIdx].SmithInfo[0] = string.Concat(new string[]
						{
							"mod:",
							gammaMag.ToString("0.00;-0.00;0.00"),
							",ph:",
							gammaPhase.ToString("0.00;-0.00;0.00"),
							",",
							z.Imag.ToString("0.00;-0.00;0.00"),
							"Ω,",
							lcValue.ToString("0.00;-0.00;0.00"),
							unit,
							",VSWR:",
							vswr.ToString("0.00;-0.00;0.00"),
							" RL:",
							returnLoss.ToString("0.00;-0.00;0.00")
						});
					}
					else
					{
						this.plotter1.markers[TraceIdx, MkIdx].SmithInfo[0] = lcValue.ToString("0.00;-0.00;0.00") + unit + " " + z.Imag.ToString("0.00;-0.00;0.00") + "Ω";
					}
					break;
				}
				// SWR uses the same layout and delta rule as PHASE and LOG_MAG.
				case Marker.FormatTypeEnum.SWR:
					if (this.markers[TraceIdx, MkIdx].DeltaEnable && MkIdx != 0)
					{
						delta = Math.Abs(this.markers[TraceIdx, 0].OrdinateValue.Real - marker.OrdinateValue.Real);
						string[] parts = new string[]
						{
							mkLabel,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit),
							VnaForm.FormatMkMeasString(delta, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							parts[0].PadLeft(3),
							parts[1],
							" ",
							parts[2].PadLeft(11),
							" ",
							parts[3].PadLeft(8),
							" D:",
							parts[4].PadLeft(8)
						});
					}
					else
					{
						string[] parts = new string[]
						{
							mkLabel,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							parts[0].PadLeft(3),
							parts[1],
							" ",
							parts[2].PadLeft(11),
							" ",
							parts[3].PadLeft(8)
						});
					}
					break;
				}
			}
			else if (this.markers[TraceIdx, MkIdx].DeltaEnable && MkIdx != 0)
			{
				delta = Math.Abs(this.markers[TraceIdx, 0].OrdinateValue.Real - marker.OrdinateValue.Real);
				string[] parts = new string[]
				{
					mkLabel,
					(MkIdx + 1).ToString(),
					VnaForm.FormatMkFreqString(marker.AbscissaValue),
					VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit),
					VnaForm.FormatMkMeasString(delta, marker.OrdinateUnit)
				};
				result = string.Concat(new string[]
				{
					parts[0].PadLeft(3),
					parts[1],
					" ",
					parts[2].PadLeft(11),
					" ",
					parts[3].PadLeft(8),
					" D:",
					parts[4].PadLeft(8)
				});
			}
			else
			{
				string[] parts = new string[]
				{
					mkLabel,
					(MkIdx + 1).ToString(),
					VnaForm.FormatMkFreqString(marker.AbscissaValue),
					VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit)
				};
				result = string.Concat(new string[]
				{
					parts[0].PadLeft(3),
					parts[1],
					" ",
					parts[2].PadLeft(11),
					" ",
					parts[3].PadLeft(8)
				});
			}
			return result;
		}

		/// <summary>
		/// For every trace that is ON, clamps the frequency of each enabled or selected marker into
		/// the StartFrequency to StopFrequency range. Only AbscissaValue changes; FreqVectorIdx is
		/// left as it was.
		/// </summary>
		private void ChkActiveMkFreq()
		{
			for (int i = 0; i < TRACE_NUMBER; i++)
			{
				if (this.TraceStateVector[i] == TraceState.ON)
				{
					for (int j = 0; j < MARKER_PER_TRACE; j++)
					{
						if (this.markers[i, j].Enabled || this.markers[i, j].Selected)
						{
							if (this.markers[i, j].AbscissaValue < this.StartFrequency.UiVal)
							{
								this.markers[i, j].AbscissaValue = this.StartFrequency.UiVal;
							}
							if (this.markers[i, j].AbscissaValue > this.StopFrequency.UiVal)
							{
								this.markers[i, j].AbscissaValue = this.StopFrequency.UiVal;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the UI coupling setting into HwVal as a side effect, then reports coupling as any
		/// nonzero value.
		/// </summary>
		private bool IsCoupledMks()
		{
			if (this.CoupledMarkers.HwVal != this.CoupledMarkers.UiVal)
			{
				this.CoupledMarkers.HwVal = this.CoupledMarkers.UiVal;
			}
			return this.CoupledMarkers.HwVal != 0;
		}

		/// <summary>
		/// Refreshes the markers of one trace on each pass. For each enabled or selected marker,
		/// min/max tracking runs first, so the value is then read at the updated sweep index. The
		/// value comes from the reference list when the trace shows the reference, otherwise from
		/// the live data. The display string is then rebuilt. With coupling on, the selected
		/// trace's marker positions are then pushed to the other traces.
		/// </summary>
		private void SetMksInMainLoop(int iTrace, bool isCoupled)
		{
			for (int i = 0; i < MARKER_PER_TRACE; i++)
			{
				if (this.markers[iTrace, i].Selected || this.markers[iTrace, i].Enabled)
				{
					// MaxMinEnable 1 tracks the minimum and 2 tracks the maximum; both also need
					// TrackEnable.
					if (this.markers[iTrace, i].MaxMinEnable == 1 && this.markers[iTrace, i].TrackEnable)
					{
						this.FindMinMK(iTrace, i);
					}
					if (this.markers[iTrace, i].MaxMinEnable == 2 && this.markers[iTrace, i].TrackEnable)
					{
						this.FindMaxMK(iTrace, i);
					}
					// An index outside FreqTable leaves the marker's previous value and text in
					// place.
					if (this.markers[iTrace, i].FreqVectorIdx.UiVal >= 0 && this.markers[iTrace, i].FreqVectorIdx.UiVal < this.FreqTable.Length)
					{
						if (this.TraceDisplayModeVector[iTrace] == TraceDisplayMode.Reference)
						{
							this.markers[iTrace, i].OrdinateValue.Real = this.plotter1.YrefList[iTrace][this.markers[iTrace, i].FreqVectorIdx.UiVal].Real;
							this.markers[iTrace, i].OrdinateValue.Imag = this.plotter1.YrefList[iTrace][this.markers[iTrace, i].FreqVectorIdx.UiVal].Imag;
						}
						else
						{
							this.markers[iTrace, i].OrdinateValue.Real = this.plotter1.YdataList[iTrace][this.markers[iTrace, i].FreqVectorIdx.UiVal].Real;
							this.markers[iTrace, i].OrdinateValue.Imag = this.plotter1.YdataList[iTrace][this.markers[iTrace, i].FreqVectorIdx.UiVal].Imag;
						}
						this.markers[iTrace, i].DisplayString = this.GenerateMkString(iTrace, i);
					}
				}
			}
			if (!isCoupled)
			{
				return;
			}
			// Coupling only runs while the selected trace is processed, so calls for other traces
			// never copy positions.
			if (iTrace == this.TraceSelected - 1)
			{
				for (int j = 0; j < TRACE_NUMBER; j++)
				{
					if (j != iTrace)
					{
						if (this.TraceStateVector[j] == TraceState.ON)
						{
							for (int k = 0; k < MARKER_PER_TRACE; k++)
							{
								// Only same-numbered markers that are enabled on both traces are
								// coupled, and only on target traces that are ON.
								if (this.markers[iTrace, k].Enabled && this.markers[j, k].Enabled && this.markers[iTrace, k].FreqVectorIdx.UiVal >= 0 && this.markers[iTrace, k].FreqVectorIdx.UiVal < this.FreqTable.Length)
								{
									// The coupled value always comes from YdataList, even when the
									// target shows the reference, and its imaginary part is set to
									// 0.
									BasicCplx ordinateValue = new BasicCplx(this.plotter1.YdataList[j][this.markers[iTrace, k].FreqVectorIdx.UiVal].Real, 0.0);
									// The rebuilt marker keeps the target's Enabled, Selected,
									// FormatType and OrdinateUnit. It takes the frequency, its
									// unit and the sweep index from the selected trace's marker,
									// and starts with an empty display string.
									this.markers[j, k] = new Marker(this.markers[j, k].Enabled, this.markers[j, k].Selected, this.markers[j, k].FormatType, this.markers[iTrace, k].AbscissaValue, this.markers[iTrace, k].AbscissaUnit, ordinateValue, this.markers[j, k].OrdinateUnit, this.markers[iTrace, k].FreqVectorIdx, "");
									this.markers[j, k].DisplayString = this.GenerateMkString(j, k);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Maps the menu number 0 to 4 to a measurement. Any other number gives Unassigned.
		/// GetMeasureNumber is the inverse.
		/// </summary>
		private TraceMeas GetTraceMeasure(int measureNumber)
		{
			TraceMeas result = TraceMeas.Unassigned;
			switch (measureNumber)
			{
			case 0:
				result = TraceMeas.Unassigned;
				break;
			case 1:
				result = TraceMeas.S11;
				break;
			case 2:
				result = TraceMeas.S21;
				break;
			case 3:
				result = TraceMeas.S12;
				break;
			case 4:
				result = TraceMeas.S22;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of GetTraceMeasure. Any value without a case gives 0.
		/// </summary>
		private int GetMeasureNumber(TraceMeas traceMeas)
		{
			int result = 0;
			switch (traceMeas)
			{
			case TraceMeas.Unassigned:
				result = 0;
				break;
			case TraceMeas.S11:
				result = 1;
				break;
			case TraceMeas.S21:
				result = 2;
				break;
			case TraceMeas.S12:
				result = 3;
				break;
			case TraceMeas.S22:
				result = 4;
				break;
			}
			return result;
		}

		/// <summary>
		/// Maps the format number 0 to 11 to a TraceFormat. Numbers outside that range give
		/// Unassigned. GetFormatNumber is the inverse, so a round trip keeps the value.
		/// </summary>
		private TraceFormat GetTraceFormat(int formatNumber)
		{
			TraceFormat result = TraceFormat.Unassigned;
			switch (formatNumber)
			{
			case 0:
				result = TraceFormat.Unassigned;
				break;
			case 1:
				result = TraceFormat.LogMag;
				break;
			case 2:
				result = TraceFormat.Smith;
				break;
			case 3:
				result = TraceFormat.Phase;
				break;
			case 4:
				result = TraceFormat.Delay;
				break;
			case 5:
				result = TraceFormat.Polar;
				break;
			case 6:
				result = TraceFormat.LinMag;
				break;
			case 7:
				result = TraceFormat.SWR;
				break;
			case 8:
				result = TraceFormat.Real;
				break;
			case 9:
				result = TraceFormat.Imm;
				break;
			case 10:
				result = TraceFormat.InvSmith;
				break;
			case 11:
				result = TraceFormat.UnPhase;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of GetTraceFormat. Any value without a case gives 0.
		/// </summary>
		private int GetFormatNumber(TraceFormat traceFormat)
		{
			int result = 0;
			switch (traceFormat)
			{
			case TraceFormat.Unassigned:
				result = 0;
				break;
			case TraceFormat.LogMag:
				result = 1;
				break;
			case TraceFormat.Smith:
				result = 2;
				break;
			case TraceFormat.Phase:
				result = 3;
				break;
			case TraceFormat.Delay:
				result = 4;
				break;
			case TraceFormat.Polar:
				result = 5;
				break;
			case TraceFormat.LinMag:
				result = 6;
				break;
			case TraceFormat.SWR:
				result = 7;
				break;
			case TraceFormat.Real:
				result = 8;
				break;
			case TraceFormat.Imm:
				result = 9;
				break;
			case TraceFormat.InvSmith:
				result = 10;
				break;
			case TraceFormat.UnPhase:
				result = 11;
				break;
			}
			return result;
		}

		/// <summary>
		/// Chooses the grid from the formats of the traces that are ON. Only Smith counts as a
		/// Smith chart, so InvSmith and Polar count as standard. Smith together with other formats
		/// gives the combined view. With no trace ON the grid is Standard.
		/// </summary>
		private void SetPlotGridType()
		{
			bool standardOn = false;
			bool smithOn = false;
			for (int i = 0; i < TRACE_NUMBER; i++)
			{
				if (this.TraceStateVector[i] == TraceState.ON)
				{
					if (this.TraceFormatVector[i] == TraceFormat.Smith)
					{
						smithOn = true;
					}
					else
					{
						standardOn = true;
					}
				}
			}
			if (standardOn && !smithOn)
			{
				this.plotter1.PlotType = PlotTypeEnum.Standard;
				return;
			}
			if (!standardOn && smithOn)
			{
				this.plotter1.PlotType = PlotTypeEnum.SmithChart;
				return;
			}
			if (standardOn && smithOn)
			{
				this.plotter1.PlotType = PlotTypeEnum.StandardAndSmithChart;
				return;
			}
			this.plotter1.PlotType = PlotTypeEnum.Standard;
		}

		/// <summary>
		/// Makes the same choice as SetPlotGridType but applies it through ChangePlotMode instead
		/// of setting PlotType.
		/// </summary>
		private void ChangePlotGridType()
		{
			bool standardOn = false;
			bool smithOn = false;
			for (int i = 0; i < TRACE_NUMBER; i++)
			{
				if (this.TraceStateVector[i] == TraceState.ON)
				{
					if (this.TraceFormatVector[i] == TraceFormat.Smith)
					{
						smithOn = true;
					}
					else
					{
						standardOn = true;
					}
				}
			}
			if (standardOn && !smithOn)
			{
				this.plotter1.ChangePlotMode(PlotTypeEnum.Standard);
				return;
			}
			if (!standardOn && smithOn)
			{
				this.plotter1.ChangePlotMode(PlotTypeEnum.SmithChart);
				return;
			}
			if (standardOn && smithOn)
			{
				this.plotter1.ChangePlotMode(PlotTypeEnum.StandardAndSmithChart);
				return;
			}
			this.plotter1.ChangePlotMode(PlotTypeEnum.Standard);
		}

		/// <summary>
		/// Rescales the selected trace from the extremes of its current data. The ±400 seeds mean a
		/// change happens only if some value exceeds -400 and some value is below 400. The Smith
		/// scan never sets the found flags, and other formats are not scanned, so only LogMag,
		/// Phase and SWR get rescaled.
		/// </summary>
		private void SetAutoscale()
		{
			int traceIndex = this.TraceSelected - 1;
			bool maxFound = false;
			bool minFound = false;
			BasicCplx maxVal = new BasicCplx(-400.0, -400.0);
			BasicCplx minVal = new BasicCplx(400.0, 400.0);
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
			case TraceFormat.Phase:
			case TraceFormat.SWR:
				for (int i = 0; i < this.plotter1.YdataList[traceIndex].Length; i++)
				{
					if (maxVal.Real < this.plotter1.YdataList[traceIndex][i].Real)
					{
						maxVal.Real = this.plotter1.YdataList[traceIndex][i].Real;
						maxFound = true;
					}
					if (minVal.Real > this.plotter1.YdataList[traceIndex][i].Real)
					{
						minVal.Real = this.plotter1.YdataList[traceIndex][i].Real;
						minFound = true;
					}
				}
				break;
			case TraceFormat.Smith:
			{
				for (int j = 0; j < this.plotter1.YdataList[traceIndex].Length; j++)
				{
					if (maxVal.Real < this.plotter1.YdataList[traceIndex][j].Real)
					{
						maxVal.Real = this.plotter1.YdataList[traceIndex][j].Real;
					}
					if (maxVal.Imag < this.plotter1.YdataList[traceIndex][j].Imag)
					{
						maxVal.Imag = this.plotter1.YdataList[traceIndex][j].Imag;
					}
					if (minVal.Real > this.plotter1.YdataList[traceIndex][j].Real)
					{
						minVal.Real = this.plotter1.YdataList[traceIndex][j].Real;
					}
					if (minVal.Imag > this.plotter1.YdataList[traceIndex][j].Imag)
					{
						minVal.Imag = this.plotter1.YdataList[traceIndex][j].Imag;
					}
				}
				break;
			}
			}
			double pointPerDiv = 0.0;
			if (maxFound && minFound)
			{
				switch (this.TraceFormatVector[traceIndex])
				{
				case TraceFormat.LogMag:
				case TraceFormat.SWR:
					// An SWR minimum below 1 replaces the range with 1 to 2, which gives 0.1 per
					// division.
					if (this.TraceFormatVector[traceIndex] == TraceFormat.SWR && minVal.Real < 1.0)
					{
						maxVal.Real = 2.0;
						minVal.Real = 1.0;
					}
					// The top of the data becomes the reference level at the top position, rounded
					// to 0.1 and clamped. The division is one tenth of the span, snapped by
					// FindNearPointPerDivValue. For example, max -2.34 and min -48.7 give a
					// reference of -2.3 and a wanted 4.636 per division.
					this.RefLevel[traceMeasId, traceIndex].UiVal = maxVal.Real;
					this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
					this.CheckRefLevel(traceIndex);
					this.RefPosition[traceMeasId, traceIndex].UiVal = this.RefPosition[traceMeasId, traceIndex].MaxVal;
					this.CheckRefPosition(traceIndex);
					pointPerDiv = (maxVal.Real - minVal.Real) / 10.0;
					this.FindNearPointPerDivValue(traceMeasId, traceIndex, pointPerDiv);
					break;
				case TraceFormat.Phase:
					// Phase is referenced at 0 degrees, placed at half the span of the allowed
					// position range. With a range of 0 to 10 that is position 5.
					this.RefLevel[traceMeasId, traceIndex].UiVal = 0.0;
					this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
					this.CheckRefLevel(traceIndex);
					this.RefPosition[traceMeasId, traceIndex].UiVal = (this.RefPosition[traceMeasId, traceIndex].MaxVal - this.RefPosition[traceMeasId, traceIndex].MinVal) / 2.0;
					this.CheckRefPosition(traceIndex);
					pointPerDiv = (maxVal.Real - minVal.Real) / 10.0;
					this.FindNearPointPerDivValue(traceMeasId, traceIndex, pointPerDiv);
					break;
				}
			}
		}

		/// <summary>
		/// Clamps the reference level to the limits of the trace's format and rounds it to one
		/// decimal, away from zero at midpoints. Smith and unlisted formats keep both limits at 0,
		/// which forces the level to 0.
		/// </summary>
		private void CheckRefLevel(int traceIndex)
		{
			double minLevel = 0.0;
			double maxLevel = 0.0;
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				minLevel = RefLevelDbMin;
				maxLevel = RefLevelDbMax;
				break;
			case TraceFormat.Phase:
				minLevel = RefLevelDegMin;
				maxLevel = RefLevelDegMax;
				break;
			case TraceFormat.SWR:
				minLevel = RefLevelSwrMin;
				maxLevel = RefLevelSwrMax;
				break;
			case TraceFormat.Smith:
				break;
			}
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			if (this.RefLevel[traceMeasId, traceIndex].UiVal < minLevel)
			{
				this.RefLevel[traceMeasId, traceIndex].UiVal = minLevel;
			}
			if (this.RefLevel[traceMeasId, traceIndex].UiVal > maxLevel)
			{
				this.RefLevel[traceMeasId, traceIndex].UiVal = maxLevel;
			}
			this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Clamps the reference position to RefPositionMin to RefPositionMax, the same range for
		/// every format.
		/// </summary>
		private void CheckRefPosition(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			double maxPosition = RefPositionMax;
			if (this.RefPosition[traceMeasId, traceIndex].UiVal < RefPositionMin)
			{
				this.RefPosition[traceMeasId, traceIndex].UiVal = RefPositionMin;
			}
			if (this.RefPosition[traceMeasId, traceIndex].UiVal > maxPosition)
			{
				this.RefPosition[traceMeasId, traceIndex].UiVal = maxPosition;
			}
		}

		/// <summary>
		/// Keeps the division index inside the table for the trace's format. Smith and unlisted
		/// formats have a maximum of 0, which forces the index to 0.
		/// </summary>
		private void CheckPointPerDivIdx(int traceIndex)
		{
			int maxIdx = 0;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				maxIdx = this.PointPerDiv_LogMag.Length - 1;
				break;
			case TraceFormat.Phase:
				maxIdx = this.PointPerDiv_Phase.Length - 1;
				break;
			case TraceFormat.SWR:
				maxIdx = this.PointPerDiv_SWR.Length - 1;
				break;
			case TraceFormat.Smith:
				break;
			}
			if (this.PointPerDivIdx[traceMeasId, traceIndex].UiVal < 0)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 0;
			}
			if (this.PointPerDivIdx[traceMeasId, traceIndex].UiVal > maxIdx)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = maxIdx;
			}
		}

		/// <summary>
		/// Resets the LogMag and Phase scale slots of every trace to defaults. The SWR slots are
		/// not touched here.
		/// </summary>
		private void SetScaleDefaultParameter()
		{
			for (int i = 0; i < TRACE_NUMBER; i++)
			{
				int traceMeasId = this.GetTraceMeasId(TraceFormat.LogMag);
				this.RefLevel[traceMeasId, i].UiVal = RefLevelDefault;
				this.RefPosition[traceMeasId, i].UiVal = RefPositionDefault;
				this.PointPerDivIdx[traceMeasId, i].UiVal = PointPerDivIdx_dB_Default;
				traceMeasId = this.GetTraceMeasId(TraceFormat.Phase);
				this.RefLevel[traceMeasId, i].UiVal = RefLevelDefault;
				this.RefPosition[traceMeasId, i].UiVal = RefPositionDefault;
				this.PointPerDivIdx[traceMeasId, i].UiVal = PointPerDivIdx_Deg_Default;
			}
		}

		/// <summary>
		/// Sets the default division index for LogMag, Phase or SWR. Smith returns without a
		/// change, and other formats are left as they are.
		/// </summary>
		private void SetPointPerDivDefaultValue(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_dB_Default;
				break;
			case TraceFormat.Phase:
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_Deg_Default;
				break;
			case TraceFormat.SWR:
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_SWR_Default;
				break;
			case TraceFormat.Smith:
				return;
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_dB_Default;
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = PointPerDivIdx_Deg_Default;
			}
		}

		/// <summary>
		/// Resets the reference level of the trace's current format, rounded to one decimal like
		/// every other path.
		/// </summary>
		private void SetRefLevelDefaultValue(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.RefLevel[traceMeasId, traceIndex].UiVal = RefLevelDefault;
			this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
		}

		private void SetRefPositionDefaultValue(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.RefPosition[traceMeasId, traceIndex].UiVal = RefPositionDefault;
		}

		/// <summary>
		/// Builds the per-division label from the table entry at the stored index. LogMag and Phase
		/// show whole numbers and SWR one decimal; for example, an entry of 10 gives "10dB/div" and
		/// 0.5 gives "0.5SWR/div". Smith and unlisted formats give an empty string. The index must
		/// already be in range, which CheckPointPerDivIdx ensures.
		/// </summary>
		private string FormatScaleString(int traceIndex)
		{
			string result = "";
			string unit = "";
			string valueStr = "";
			double pointPerDiv = 0.0;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				unit = "dB/div";
				pointPerDiv = this.PointPerDiv_LogMag[this.PointPerDivIdx[traceMeasId, traceIndex].UiVal];
				valueStr = pointPerDiv.ToString("##0");
				break;
			case TraceFormat.Phase:
				unit = "°/div";
				pointPerDiv = this.PointPerDiv_Phase[this.PointPerDivIdx[traceMeasId, traceIndex].UiVal];
				valueStr = pointPerDiv.ToString("##0");
				break;
			case TraceFormat.SWR:
				unit = "SWR/div";
				pointPerDiv = this.PointPerDiv_SWR[this.PointPerDivIdx[traceMeasId, traceIndex].UiVal];
				valueStr = pointPerDiv.ToString("##0.0");
				break;
			case TraceFormat.Smith:
				return result;
			}
			result = valueStr + unit;
			return result;
		}

		/// <summary>
		/// Returns only the per-division unit, or an empty string for formats without a scale.
		/// </summary>
		private string FormatScaleUnit(int traceIndex)
		{
			string result = "";
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				result = "dB/div";
				break;
			case TraceFormat.Phase:
				result = "°/div";
				break;
			case TraceFormat.SWR:
				result = "SWR/div";
				break;
			}
			return result;
		}

		/// <summary>
		/// Formats the reference level with one decimal and its unit, for example "-2.3dB". Formats
		/// other than LogMag, Phase and SWR give an empty string.
		/// </summary>
		private string FormatRefLevel(int traceIndex)
		{
			string result = "";
			string unit = "";
			string valueStr = "";
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
			{
				unit = "dB";
				valueStr = this.RefLevel[traceMeasId, traceIndex].UiVal.ToString("##0.0");
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
			{
				unit = "°";
				valueStr = this.RefLevel[traceMeasId, traceIndex].UiVal.ToString("##0.0");
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.SWR)
			{
				unit = "SWR";
				valueStr = this.RefLevel[traceMeasId, traceIndex].UiVal.ToString("##0.0");
			}
			result = valueStr + unit;
			return result;
		}

		private string FormatRefLevelUnit(int traceIndex)
		{
			string result = "";
			if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
			{
				result = "dB";
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
			{
				result = "°";
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.SWR)
			{
				result = "SWR";
			}
			return result;
		}

		/// <summary>
		/// The position is shown with the default ToString, with no unit.
		/// </summary>
		private string FormatRefPos(int traceIndex)
		{
			string result = "";
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			result = this.RefPosition[traceMeasId, traceIndex].UiVal.ToString();
			return result;
		}

		/// <summary>
		/// Steps the selected trace's reference level, rounds and clamps it, redraws without a full
		/// reset, and reloads scale menu entry 1. Clamping after the step keeps the stored value
		/// within the format limits.
		/// </summary>
		private int SetRefLevelIncr(IncrDirection IncrDir, double IncrCount)
		{
			int traceIndex = this.TraceSelected - 1;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.RefLevel[traceMeasId, traceIndex].Incr(IncrDir, IncrCount);
			this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
			this.CheckRefLevel(traceIndex);
			this.InitPlotCb(false);
			this.LoadScaleMenuCb(1);
			return 0;
		}

		/// <summary>
		/// Steps the reference position, clamps it, redraws, and reloads scale menu entry 2.
		/// </summary>
		private int SetRefPosIncr(IncrDirection IncrDir, double IncrCount)
		{
			int traceIndex = this.TraceSelected - 1;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.RefPosition[traceMeasId, traceIndex].Incr(IncrDir, IncrCount);
			this.CheckRefPosition(this.TraceSelected - 1);
			this.InitPlotCb(false);
			this.LoadScaleMenuCb(2);
			return 0;
		}

		/// <summary>
		/// Steps the division index, clamps it to the format's table, redraws, and reloads scale
		/// menu entry 3.
		/// </summary>
		private int SetPointPerDivIdxIncr(IncrDirection IncrDir, double IncrCount)
		{
			int traceIndex = this.TraceSelected - 1;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.PointPerDivIdx[traceMeasId, traceIndex].Incr(IncrDir, IncrCount);
			this.CheckPointPerDivIdx(traceIndex);
			this.InitPlotCb(false);
			this.LoadScaleMenuCb(3);
			return 0;
		}
	}
}
