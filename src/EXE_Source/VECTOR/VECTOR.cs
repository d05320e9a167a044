using System;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using FTD2XX_NET;

namespace VECTOR
{
	public partial class VnaForm : Form
	{
		private int SetMkFreq(double coeff)
		{
			string text = "";
			double num = 0.0;
			double value = 0.0;
			int selectedTrace = this.TraceSelected - 1;
			int selMk = this.GetSelectedMarker(selectedTrace);
			if (selMk >= 0)
			{
				if (ExtractNumFromString(this.txtParamEdit.Text, out text))
				{
					try
					{
						num = Convert.ToDouble(text);
						value = num * coeff;
					}
					catch (Exception)
					{
						return 0;
					}
					this.markers[selectedTrace, selMk].AbscissaValue = this.CheckMkFrequency(value);
				}
				this.DisplaySelMarkerFreq();
				base.ActiveControl = this.txtParamEdit;
			}
			return 0;
		}

		private int SetMkFreqIncr(IncrDirection IncrDir, double IncrCount)
		{
			int selectedTrace = this.TraceSelected - 1;
			int selMk = this.GetSelectedMarker(selectedTrace);
			if (selMk >= 0)
			{
				this.markers[selectedTrace, selMk].FreqVectorIdx.Incr(IncrDir, IncrCount);
				if (this.markers[selectedTrace, selMk].FreqVectorIdx.UiVal > this.SweepPointN.UiVal - 1)
				{
					this.markers[selectedTrace, selMk].FreqVectorIdx.UiVal = this.SweepPointN.UiVal - 1;
				}
				this.markers[selectedTrace, selMk].AbscissaValue = (double)Convert.ToDouble(this.FreqTable[this.markers[selectedTrace, selMk].FreqVectorIdx.UiVal]) * 1E-06;
				this.LoadMkSelFreqCb(0);
			}
			return 0;
		}

		private int MkFreqUp(double coeff)
		{
			this.SetMkFreqIncr(IncrDirection.Up, 1.0);
			return 0;
		}

		private int MkFreqDown(double coeff)
		{
			this.SetMkFreqIncr(IncrDirection.Down, 1.0);
			return 0;
		}

		private int MKnext(IncrDirection IncrDir, double IncrCount)
		{
			int selectedTrace = this.TraceSelected - 1;
			int num = 0;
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
				if (this.SelectedMarker > 8)
				{
					this.SelectedMarker = 1;
				}
				if (this.SelectedMarker < 1)
				{
					this.SelectedMarker = 8;
				}
				num++;
			}
			while (!this.markers[selectedTrace, this.SelectedMarker - 1].Enabled && num < 8);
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

		private int FindMkIdx(uint MkFreqHz, uint[] inFreqTable, int inSweepPoints, ref bool PointChanged)
		{
			int result = -1;
			bool flag = false;
			if (MkFreqHz == inFreqTable[0])
			{
				result = 0;
				flag = true;
				PointChanged = false;
			}
			else
			{
				for (int i = 1; i < inSweepPoints && !flag; i++)
				{
					if (MkFreqHz == inFreqTable[i])
					{
						flag = true;
						PointChanged = false;
						result = i;
					}
					else if (MkFreqHz > inFreqTable[i - 1] && MkFreqHz < inFreqTable[i])
					{
						uint num = MkFreqHz - inFreqTable[i - 1];
						uint num2 = inFreqTable[i] - MkFreqHz;
						if (num2 <= num)
						{
							result = i;
						}
						else
						{
							result = i - 1;
						}
						flag = true;
						PointChanged = true;
					}
				}
			}
			return result;
		}

		private void AssignTraceMkXlabel(int TraceIdx, string Xlabel)
		{
			for (int i = 0; i < 8; i++)
			{
				this.markers[TraceIdx, i].AbscissaUnit = Xlabel;
			}
		}

		private void AssignTraceMkYlabel(int TraceIdx, string Ylabel, Marker.FormatTypeEnum FormatType)
		{
			for (int i = 0; i < 8; i++)
			{
				this.markers[TraceIdx, i].OrdinateUnit = Ylabel;
				this.markers[TraceIdx, i].FormatType = FormatType;
			}
		}

		private static string FormatMkFreqString(double freq)
		{
			string result = "";
			double num = freq * 1000000.0;
			double num2 = num;
			string text = "MHz";
			if (num >= 1000000000.0)
			{
				num2 = num * 1E-09;
				text = "GHz";
			}
			else if (num >= 1000000.0)
			{
				num2 = num * 1E-06;
				text = "MHz";
			}
			else if (num >= 1000.0)
			{
				num2 = num * 0.001;
				text = "kHz";
			}
			else
			{
				num2 = num * 1.0;
				text = "Hz";
			}
			result = num2.ToString("##0.0000");
			result += text;
			return result;
		}

		private static string FormatMkMeasString(double val, string UnitsVal)
		{
			return val.ToString("+##0.00;-##0.00;+##0.00") + UnitsVal;
		}

		private void Cplx_to_Polar(BasicCplx v, ref double m, ref double p)
		{
			m = Math.Sqrt(v.Real * v.Real + v.Imag * v.Imag);
			p = Math.Atan2(v.Imag, v.Real) * 180.0 / 3.1415926535897931;
		}

		private void CalcolaRCL(BasicCplx v, double freq, ref double c, ref string mis)
		{
			c = 0.0;
			if (v.Imag >= 0.0)
			{
				c = 1000.0 * v.Imag / (6.2831853071795862 * freq);
				mis = "nH";
			}
			else
			{
				c = -1000000.0 / (6.2831853071795862 * freq * v.Imag);
				mis = "pF";
			}
		}

		private string GenerateMkString(int TraceIdx, int MkIdx)
		{
			string result = "";
			Marker marker = this.markers[TraceIdx, MkIdx];
			string text = "Mk";
			double num = 0.0;
			if (this.markers[TraceIdx, MkIdx].Selected)
			{
				text = "*Mk";
			}
			Marker.FormatTypeEnum formatType = marker.FormatType;
			if (formatType != Marker.FormatTypeEnum.LOG_MAG)
			{
				switch (formatType)
				{
				case Marker.FormatTypeEnum.PHASE:
					if (this.markers[TraceIdx, MkIdx].DeltaEnable && MkIdx != 0)
					{
						num = Math.Abs(this.markers[TraceIdx, 0].OrdinateValue.Real - marker.OrdinateValue.Real);
						string[] array = new string[]
						{
							text,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit),
							VnaForm.FormatMkMeasString(num, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							array[0].PadLeft(3),
							array[1],
							" ",
							array[2].PadLeft(11),
							" ",
							array[3].PadLeft(8),
							" D:",
							array[4].PadLeft(8)
						});
					}
					else
					{
						string[] array2 = new string[]
						{
							text,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							array2[0].PadLeft(3),
							array2[1],
							" ",
							array2[2].PadLeft(11),
							" ",
							array2[3].PadLeft(8)
						});
					}
					break;
				case Marker.FormatTypeEnum.SMITH:
				{
					BasicCplx basicCplx = CalculateZ(marker.OrdinateValue);
					string text2 = "";
					double value14 = 0.0;
					double value15 = 0.0;
					double value16 = 0.0;
					double value17 = 0.0;
					double value18 = 0.0;
					double value19 = 0.0;
					double value20 = 0.0;
					this.Cplx_to_Polar(basicCplx, ref value14, ref value15);
					this.CalcolaRCL(basicCplx, marker.AbscissaValue, ref value16, ref text2);
					this.Cplx_to_Polar(marker.OrdinateValue, ref value17, ref value18);
					value19 = (1.0 + value17) / (1.0 - value17);
					value20 = -20.0 * Math.Log10(value17);
					string[] array3 = new string[]
					{
						text,
						(MkIdx + 1).ToString(),
						marker.AbscissaValue.ToString("##0.0000"),
						basicCplx.Real.ToString("0.00;-0.00;0.00")
					};
					result = string.Concat(new string[]
					{
						array3[0],
						array3[1],
						" ",
						array3[2],
						" ",
						array3[3],
						"Ω"
					});
					if (MkIdx == 0 && this.ServiceMode)
					{
						this.plotter1.markers[TraceIdx, MkIdx].SmithInfo[0] = string.Concat(new string[]
						{
							"mod:",
							value17.ToString("0.00;-0.00;0.00"),
							",ph:",
							value18.ToString("0.00;-0.00;0.00"),
							",",
							basicCplx.Imag.ToString("0.00;-0.00;0.00"),
							"Ω,",
							value16.ToString("0.00;-0.00;0.00"),
							text2,
							",VSWR:",
							value19.ToString("0.00;-0.00;0.00"),
							" RL:",
							value20.ToString("0.00;-0.00;0.00")
						});
					}
					else
					{
						this.plotter1.markers[TraceIdx, MkIdx].SmithInfo[0] = value16.ToString("0.00;-0.00;0.00") + text2 + " " + basicCplx.Imag.ToString("0.00;-0.00;0.00") + "Ω";
					}
					break;
				}
				case Marker.FormatTypeEnum.SWR:
					if (this.markers[TraceIdx, MkIdx].DeltaEnable && MkIdx != 0)
					{
						num = Math.Abs(this.markers[TraceIdx, 0].OrdinateValue.Real - marker.OrdinateValue.Real);
						string[] array4 = new string[]
						{
							text,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit),
							VnaForm.FormatMkMeasString(num, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							array4[0].PadLeft(3),
							array4[1],
							" ",
							array4[2].PadLeft(11),
							" ",
							array4[3].PadLeft(8),
							" D:",
							array4[4].PadLeft(8)
						});
					}
					else
					{
						string[] array5 = new string[]
						{
							text,
							(MkIdx + 1).ToString(),
							VnaForm.FormatMkFreqString(marker.AbscissaValue),
							VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit)
						};
						result = string.Concat(new string[]
						{
							array5[0].PadLeft(3),
							array5[1],
							" ",
							array5[2].PadLeft(11),
							" ",
							array5[3].PadLeft(8)
						});
					}
					break;
				}
			}
			else if (this.markers[TraceIdx, MkIdx].DeltaEnable && MkIdx != 0)
			{
				num = Math.Abs(this.markers[TraceIdx, 0].OrdinateValue.Real - marker.OrdinateValue.Real);
				string[] array6 = new string[]
				{
					text,
					(MkIdx + 1).ToString(),
					VnaForm.FormatMkFreqString(marker.AbscissaValue),
					VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit),
					VnaForm.FormatMkMeasString(num, marker.OrdinateUnit)
				};
				result = string.Concat(new string[]
				{
					array6[0].PadLeft(3),
					array6[1],
					" ",
					array6[2].PadLeft(11),
					" ",
					array6[3].PadLeft(8),
					" D:",
					array6[4].PadLeft(8)
				});
			}
			else
			{
				string[] array7 = new string[]
				{
					text,
					(MkIdx + 1).ToString(),
					VnaForm.FormatMkFreqString(marker.AbscissaValue),
					VnaForm.FormatMkMeasString(marker.OrdinateValue.Real, marker.OrdinateUnit)
				};
				result = string.Concat(new string[]
				{
					array7[0].PadLeft(3),
					array7[1],
					" ",
					array7[2].PadLeft(11),
					" ",
					array7[3].PadLeft(8)
				});
			}
			return result;
		}

		private void ChkActiveMkFreq()
		{
			for (int i = 0; i < 4; i++)
			{
				if (this.TraceStateVector[i] == TraceState.ON)
				{
					for (int j = 0; j < 8; j++)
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

		private bool IsCoupledMks()
		{
			if (this.CoupledMarkers.HwVal != this.CoupledMarkers.UiVal)
			{
				this.CoupledMarkers.HwVal = this.CoupledMarkers.UiVal;
			}
			return this.CoupledMarkers.HwVal != 0;
		}

		private void SetMksInMainLoop(int iTrace, bool isCoupled)
		{
			for (int i = 0; i < 8; i++)
			{
				if (this.markers[iTrace, i].Selected || this.markers[iTrace, i].Enabled)
				{
					if (this.markers[iTrace, i].MaxMinEnable == 1 && this.markers[iTrace, i].TrackEnable)
					{
						this.FindMinMK(iTrace, i);
					}
					if (this.markers[iTrace, i].MaxMinEnable == 2 && this.markers[iTrace, i].TrackEnable)
					{
						this.FindMaxMK(iTrace, i);
					}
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
			if (iTrace == this.TraceSelected - 1)
			{
				for (int j = 0; j < 4; j++)
				{
					if (j != iTrace)
					{
						if (this.TraceStateVector[j] == TraceState.ON)
						{
							for (int k = 0; k < 8; k++)
							{
								if (this.markers[iTrace, k].Enabled && this.markers[j, k].Enabled && this.markers[iTrace, k].FreqVectorIdx.UiVal >= 0 && this.markers[iTrace, k].FreqVectorIdx.UiVal < this.FreqTable.Length)
								{
									BasicCplx ordinateValue = new BasicCplx(this.plotter1.YdataList[j][this.markers[iTrace, k].FreqVectorIdx.UiVal].Real, 0.0);
									this.markers[j, k] = new Marker(this.markers[j, k].Enabled, this.markers[j, k].Selected, this.markers[j, k].FormatType, this.markers[iTrace, k].AbscissaValue, this.markers[iTrace, k].AbscissaUnit, ordinateValue, this.markers[j, k].OrdinateUnit, this.markers[iTrace, k].FreqVectorIdx, "");
									this.markers[j, k].DisplayString = this.GenerateMkString(j, k);
								}
							}
						}
					}
				}
			}
		}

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

		private void SetPlotGridType()
		{
			bool flag = false;
			bool flag2 = false;
			for (int i = 0; i < 4; i++)
			{
				if (this.TraceStateVector[i] == TraceState.ON)
				{
					if (this.TraceFormatVector[i] == TraceFormat.Smith)
					{
						flag2 = true;
					}
					else
					{
						flag = true;
					}
				}
			}
			if (flag && !flag2)
			{
				this.plotter1.PlotType = PlotTypeEnum.Standard;
				return;
			}
			if (!flag && flag2)
			{
				this.plotter1.PlotType = PlotTypeEnum.SmithChart;
				return;
			}
			if (flag && flag2)
			{
				this.plotter1.PlotType = PlotTypeEnum.StandardAndSmithChart;
				return;
			}
			this.plotter1.PlotType = PlotTypeEnum.Standard;
		}

		private void SetPlotGridType2()
		{
			bool flag = false;
			bool flag2 = false;
			for (int i = 0; i < 4; i++)
			{
				if (this.TraceStateVector[i] == TraceState.ON)
				{
					if (this.TraceFormatVector[i] == TraceFormat.Smith)
					{
						flag2 = true;
					}
					else
					{
						flag = true;
					}
				}
			}
			if (flag && !flag2)
			{
				this.plotter1.ChangePlotMode(PlotTypeEnum.Standard);
				return;
			}
			if (!flag && flag2)
			{
				this.plotter1.ChangePlotMode(PlotTypeEnum.SmithChart);
				return;
			}
			if (flag && flag2)
			{
				this.plotter1.ChangePlotMode(PlotTypeEnum.StandardAndSmithChart);
				return;
			}
			this.plotter1.ChangePlotMode(PlotTypeEnum.Standard);
		}

		private void SetAutoscale()
		{
			int traceIndex = this.TraceSelected - 1;
			bool flag = false;
			bool flag2 = false;
			BasicCplx basicCplx = new BasicCplx(-400.0, -400.0);
			BasicCplx basicCplx2 = new BasicCplx(400.0, 400.0);
			int traceMeasId = -1;
			traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			TraceFormat traceFormat = this.TraceFormatVector[traceIndex];
			switch (traceFormat)
			{
			case TraceFormat.LogMag:
			case TraceFormat.Phase:
			case TraceFormat.SWR:
				for (int i = 0; i < this.plotter1.YdataList[traceIndex].Length; i++)
				{
					if (basicCplx.Real < this.plotter1.YdataList[traceIndex][i].Real)
					{
						basicCplx.Real = this.plotter1.YdataList[traceIndex][i].Real;
						flag = true;
					}
					if (basicCplx2.Real > this.plotter1.YdataList[traceIndex][i].Real)
					{
						basicCplx2.Real = this.plotter1.YdataList[traceIndex][i].Real;
						flag2 = true;
					}
				}
				break;
			case TraceFormat.Smith:
			{
				for (int j = 0; j < this.plotter1.YdataList[traceIndex].Length; j++)
				{
					if (basicCplx.Real < this.plotter1.YdataList[traceIndex][j].Real)
					{
						basicCplx.Real = this.plotter1.YdataList[traceIndex][j].Real;
					}
					if (basicCplx.Imag < this.plotter1.YdataList[traceIndex][j].Imag)
					{
						basicCplx.Imag = this.plotter1.YdataList[traceIndex][j].Imag;
					}
					if (basicCplx2.Real > this.plotter1.YdataList[traceIndex][j].Real)
					{
						basicCplx2.Real = this.plotter1.YdataList[traceIndex][j].Real;
					}
					if (basicCplx2.Imag > this.plotter1.YdataList[traceIndex][j].Imag)
					{
						basicCplx2.Imag = this.plotter1.YdataList[traceIndex][j].Imag;
					}
				}
				break;
			}
			}
			double value = 0.0;
			if (flag && flag2)
			{
				switch (this.TraceFormatVector[traceIndex])
				{
				case TraceFormat.LogMag:
				case TraceFormat.SWR:
					if (this.TraceFormatVector[traceIndex] == TraceFormat.SWR && basicCplx2.Real < 1.0)
					{
						basicCplx.Real = 2.0;
						basicCplx2.Real = 1.0;
					}
					this.RefLevel[traceMeasId, traceIndex].UiVal = basicCplx.Real;
					this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
					this.CheckRefLevel(traceIndex);
					this.RefPosition[traceMeasId, traceIndex].UiVal = this.RefPosition[traceMeasId, traceIndex].MaxVal;
					this.CheckRefPosition(traceIndex);
					value = (basicCplx.Real - basicCplx2.Real) / 10.0;
					this.FindNearPointPerDivValue(traceMeasId, traceIndex, value);
					break;
				case TraceFormat.Phase:
					this.RefLevel[traceMeasId, traceIndex].UiVal = 0.0;
					this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
					this.CheckRefLevel(traceIndex);
					this.RefPosition[traceMeasId, traceIndex].UiVal = (this.RefPosition[traceMeasId, traceIndex].MaxVal - this.RefPosition[traceMeasId, traceIndex].MinVal) / 2.0;
					this.CheckRefPosition(traceIndex);
					value = (basicCplx.Real - basicCplx2.Real) / 10.0;
					this.FindNearPointPerDivValue(traceMeasId, traceIndex, value);
					break;
				}
			}
		}

		private void CheckRefLevel(int traceIndex)
		{
			double num = 0.0;
			double num2 = 0.0;
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				num = -100.0;
				num2 = 100.0;
				break;
			case TraceFormat.Phase:
				num = -180.0;
				num2 = 180.0;
				break;
			case TraceFormat.SWR:
				num = 0.0;
				num2 = 200.0;
				break;
			case TraceFormat.Smith:
				break;
			}
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			if (this.RefLevel[traceMeasId, traceIndex].UiVal < num)
			{
				this.RefLevel[traceMeasId, traceIndex].UiVal = num;
			}
			if (this.RefLevel[traceMeasId, traceIndex].UiVal > num2)
			{
				this.RefLevel[traceMeasId, traceIndex].UiVal = num2;
			}
			this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
		}

		private void CheckRefPosition(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			double num = 10.0;
			if (this.RefPosition[traceMeasId, traceIndex].UiVal < 0.0)
			{
				this.RefPosition[traceMeasId, traceIndex].UiVal = 0.0;
			}
			if (this.RefPosition[traceMeasId, traceIndex].UiVal > num)
			{
				this.RefPosition[traceMeasId, traceIndex].UiVal = num;
			}
		}

		private void CheckPointPerDivIdx(int traceIndex)
		{
			int num = 0;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				num = this.PointPerDiv_LogMag.Length - 1;
				break;
			case TraceFormat.Phase:
				num = this.PointPerDiv_Phase.Length - 1;
				break;
			case TraceFormat.SWR:
				num = this.PointPerDiv_SWR.Length - 1;
				break;
			case TraceFormat.Smith:
				break;
			}
			if (this.PointPerDivIdx[traceMeasId, traceIndex].UiVal < 0)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 0;
			}
			if (this.PointPerDivIdx[traceMeasId, traceIndex].UiVal > num)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = num;
			}
		}

		private void SetScaleDefaultParameter()
		{
			for (int i = 0; i < 4; i++)
			{
				int traceMeasId = this.GetTraceMeasId(TraceFormat.LogMag);
				this.RefLevel[traceMeasId, i].UiVal = 0.0;
				this.RefPosition[traceMeasId, i].UiVal = 5.0;
				this.PointPerDivIdx[traceMeasId, i].UiVal = 3;
				traceMeasId = this.GetTraceMeasId(TraceFormat.Phase);
				this.RefLevel[traceMeasId, i].UiVal = 0.0;
				this.RefPosition[traceMeasId, i].UiVal = 5.0;
				this.PointPerDivIdx[traceMeasId, i].UiVal = 3;
			}
		}

		private void SetPointPerDivDefaultValue(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 3;
				break;
			case TraceFormat.Phase:
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 3;
				break;
			case TraceFormat.SWR:
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 0;
				break;
			case TraceFormat.Smith:
				return;
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 3;
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
			{
				this.PointPerDivIdx[traceMeasId, traceIndex].UiVal = 3;
			}
		}

		private void SetRefLevelDefaultValue(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.RefLevel[traceMeasId, traceIndex].UiVal = 0.0;
			this.RefLevel[traceMeasId, traceIndex].UiVal = Math.Round(this.RefLevel[traceMeasId, traceIndex].UiVal, 1, MidpointRounding.AwayFromZero);
		}

		private void SetRefPositionDefaultValue(int traceIndex)
		{
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			this.RefPosition[traceMeasId, traceIndex].UiVal = 5.0;
		}

		private string FormatScaleString(int traceIndex)
		{
			string result = "";
			string str = "";
			string text = "";
			double num = 0.0;
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			switch (this.TraceFormatVector[traceIndex])
			{
			case TraceFormat.LogMag:
				str = "dB/div";
				num = this.PointPerDiv_LogMag[this.PointPerDivIdx[traceMeasId, traceIndex].UiVal];
				text = num.ToString("##0");
				break;
			case TraceFormat.Phase:
				str = "°/div";
				num = this.PointPerDiv_Phase[this.PointPerDivIdx[traceMeasId, traceIndex].UiVal];
				text = num.ToString("##0");
				break;
			case TraceFormat.SWR:
				str = "SWR/div";
				num = this.PointPerDiv_SWR[this.PointPerDivIdx[traceMeasId, traceIndex].UiVal];
				text = num.ToString("##0.0");
				break;
			case TraceFormat.Smith:
				return result;
			}
			result = text + str;
			return result;
		}

		private string FormatScaleString2(int traceIndex)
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

		private string FormatRefLevel(int traceIndex)
		{
			string result = "";
			string str = "";
			string text = "";
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			if (this.TraceFormatVector[traceIndex] == TraceFormat.LogMag)
			{
				str = "dB";
				double uiVal = this.RefLevel[traceMeasId, traceIndex].UiVal;
				text = uiVal.ToString("##0.0");
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.Phase)
			{
				str = "°";
				double uiVal2 = this.RefLevel[traceMeasId, traceIndex].UiVal;
				text = uiVal2.ToString("##0.0");
			}
			if (this.TraceFormatVector[traceIndex] == TraceFormat.SWR)
			{
				str = "SWR";
				text = this.RefLevel[traceMeasId, traceIndex].UiVal.ToString("##0.0");
			}
			result = text + str;
			return result;
		}

		private string FormatRefLevel2(int traceIndex)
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

		private string FormatRefPos(int traceIndex)
		{
			string result = "";
			int traceMeasId = this.GetTraceMeasId(this.TraceFormatVector[traceIndex]);
			result = this.RefPosition[traceMeasId, traceIndex].UiVal.ToString();
			return result;
		}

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
