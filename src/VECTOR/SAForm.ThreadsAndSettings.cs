/*
 * Runs this form's two background loops and its settings persistence. The knob loop turns raw
 * encoder counts into up or down steps for the current menu. The sweep loop rebuilds the frequency
 * table whenever the UI values drift from the applied (HwVal) ones, and snaps enabled markers onto
 * table points. It then sends pending commands and converts each complete data block into
 * per-trace plot values by format and display mode. After that it updates marker readouts and
 * refreshes the plot. Flags such as SendSweepTableFlag and SetMeasFlag are raised elsewhere and
 * consumed once by the sweep loop. Settings flow is directory check, then XML load (recreating the
 * file on first failure), then SwSettingsCheck to clamp values; SwSettingsSave writes the same key
 * tree back.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using PNA4500DllInterface;
using PNA4500EncoderInterface;
using PNA4500batteryInteface;


namespace VECTOR
{
	public partial class SAForm : Form
	{
		#region two threads: knob and elsa
		/// <summary>
		/// Polls the encoder until RunKnobThread is cleared or a read fails. Each poll turns the
		/// count change since the last acted-on reading into whole steps and passes them to
		/// CurrentMenu.KnobFunction.
		/// </summary>
		void KnobThreadLoop()
		{
			// KnobRead0 is the baseline count; it only moves when a step is actually dispatched,
			// so small turns accumulate across polls until they reach a full step.
			int KnobRead0 = 0;
			int KnobRead = 0;
			int KeyboardState = 0;
			// The first successful read only sets the baseline, so whatever absolute count the
			// encoder starts at produces no step.
			bool FirstReading = true;
			while (RunKnobThread)
			{
				int Status = PNA4500EncoderInterfaceClass.ReadKnob(ref KnobRead, ref KeyboardState);
				// A negative status stops this loop for good and marks the knob as disconnected;
				// nothing here restarts it.
				if (Status < 0)
				{
					MessageBox.Show("VNA_KnobReadValue returns " + Status);
					KnobConnected = false;
					RunKnobThread = false;
				}
				else
				{
					int IncrValue = 0;
					if (FirstReading)
					{
						KnobRead0 = KnobRead;
						FirstReading = false;
					}
					else
					{
						IncrValue = KnobRead - KnobRead0;
						// Integer division truncates toward zero, so four counts make one step and
						// a remainder is dropped when the baseline moves: a change of +7 gives 1
						// step, while -3 gives 0 and keeps accumulating.
						IncrValue = IncrValue / 4;
					}
					if (IncrValue != 0)
					{
						// KnobFunction always receives a positive count, with the sign carried by
						// the direction; for example, a change of -9 becomes Down with 2.
						if (IncrValue > 0)
						{
							CurrentMenu.KnobFunction(IncrDirection.Up, IncrValue);
							KnobRead0 = KnobRead;
						}
						else
						{
							CurrentMenu.KnobFunction(IncrDirection.Down, -1 * IncrValue);
							KnobRead0 = KnobRead;
						}
					}
				}
			}
			Thread.Sleep(100);
		}
		#endregion
		
		#region Cb UI update functions
		/// <summary>
		/// Makes every enabled marker on a visible trace sit exactly on a sweep point. It does this
		/// by writing the marker's frequency into the slot FindMkIdx picks and recording that slot
		/// as the marker's index. Markers on traces that are not ON are left untouched.
		/// </summary>
		private void CheckFreqTablePoints(ref uint[] FreqTable)
		{
			for (int TraceIdx = 0; TraceIdx < TRACE_NUMBER; TraceIdx++)
			{
				if (TraceStateVector[TraceIdx] == TraceState.ON)
				{
					for (int MarkerIdx = 0; MarkerIdx < MARKER_PER_TRACE; MarkerIdx++)
					{
						if (markers[TraceIdx, MarkerIdx].Enabled)
						{
							bool NeedAdjustFreqTable = false;
							// Convert.ToUInt32 rounds to the nearest integer and throws
							// OverflowException for negative values or values above uint.MaxValue.
							// Nothing in this method catches that exception.
							uint MarkerFreqInHz = Convert.ToUInt32(markers[TraceIdx, MarkerIdx].AbscissaValue * Mega);
							// FindMkIdx both returns the table slot and reports, through the ref
							// flag, whether that slot's frequency differs enough that the table
							// must change.
							int MarkerTableIdx = FindMkIdx(MarkerFreqInHz, FreqTable, ref NeedAdjustFreqTable);
							// The table passed in is modified in place, so the caller's FreqTable
							// already holds the marker frequency afterwards.
							if (NeedAdjustFreqTable)
							{
								FreqTable[MarkerTableIdx] = MarkerFreqInHz;
							}
							
							// The sweep loop reads plot data at this index to produce the marker's
							// ordinate, so it must stay in step with the table just adjusted.
							markers[TraceIdx, MarkerIdx].FreqVectorIdx.UiVal = MarkerTableIdx;

							// The OR makes sure a flag raised by an earlier marker, or by other
							// code, is not cleared by a later marker that needed no change.
							SendSweepTableFlag |= NeedAdjustFreqTable;
						}
					}
				}
			}
		}
		#endregion
		
		#region ela thread

		/// <summary>
		/// Starts the sweep loop on a new thread; a second call without StopVnaThread would start
		/// another loop sharing the same fields.
		/// </summary>
		private void StartVnaThread()
		{
			SAThread = new Thread(new ThreadStart(SAThreadLoop));
			
			// The run flag is set before Start so the loop's first while check does not see a
			// stale false and exit at once.
			RunSAThread = true;
			SAThread.Start();
		}
		/// <summary>
		/// Asks the sweep loop to finish and then forces it down. It is a no-op if the thread was
		/// never created.
		/// </summary>
		private void StopVnaThread()
		{
			if (SAThread != null)
			{
				RunSAThread = false;
				if (SAThread.IsAlive)
				{
					// Gives the loop up to 100 ms to notice the cleared flag. It then calls Abort
					// whether or not the loop has ended.
					SAThread.Join(100);
					SAThread.Abort();
				}
			}
		}

		/// <summary>
		/// Runs one sweep cycle per pass: sync the frequency table with the UI, send any pending
		/// commands, read sweep data, and turn a complete block into plot values. Then it updates
		/// markers, refreshes the plot and sleeps UIRefreshTime milliseconds. The refresh and sleep
		/// happen even when no complete block arrived.
		/// </summary>
		void SAThreadLoop()
		{
			int measCount = 0;
			int vnaStatus = 0;
			float[] data = new float[0];
			// The table is built once before the loop so the first checks compare against a valid
			// table.
			FreqTable = GenerateFreqTable();

			while (RunSAThread)
			{
				#region adjust table point
				// The table is regenerated when start, stop or span changed in the UI since they
				// were last applied, or when the point count changed. The point count has no HwVal
				// copy, so the table length stands in for it.
				if ((StartFrequency.HwVal != StartFrequency.UiVal) ||
				    (StopFrequency.HwVal != StopFrequency.UiVal) || (FrequencySpan.HwVal != FrequencySpan.UiVal) || (FreqTable.Length != SweepPointN.UiVal))
				{
					FreqTable = GenerateFreqTable();
					// Copying UiVal into HwVal marks these settings as applied, so the table is
					// not rebuilt again until the UI changes them.
					StartFrequency.HwVal = StartFrequency.UiVal;
					StopFrequency.HwVal = StopFrequency.UiVal;
					FrequencySpan.HwVal = FrequencySpan.UiVal;
				}
				// Runs on every pass, so markers moved in the UI are snapped to the table and can
				// request a table resend.
				CheckFreqTablePoints(ref FreqTable);
				#endregion
				#region send command flags
				// send sweep table
				if (SendSweepTableFlag)
				{
					// After the table is sent, the plotter's frequency axis is updated from the
					// same table. Array.Copy requires plotter1.FrequencyVector to be at least
					// FreqTable.Length long.
					CmdSendSweepTable();
					Array.Copy(FreqTable, plotter1.FrequencyVector, FreqTable.Length);
					// The plot range is taken from the first and last table entries, which assumes
					// the table is ordered ascending and is not empty.
					plotter1.FreqStart = FreqTable[0];
					plotter1.FreqStop = FreqTable[FreqTable.Length - 1];

					SendSweepTableFlag = false;
				}
				
				// Calibration
				if (StartCalFlag)
				{
					// The calibration request is only cleared here; no command is sent for it.
					StartCalFlag = false;
				}
				
				// set meas
				if (SetMeasFlag)
				{
					CmdSendSetMeas();
					SetMeasFlag = false;
				}
				#endregion

				int status = 0;
				// A block is only used when the read succeeded and measCount reaches at least
				// twice the point count. Otherwise the else branch below runs.
				status = CmdReadSweepData(ref vnaStatus, ref measCount, ref data);
				// enough data
				if (status >= 0 && measCount >= 2 * SweepPointN.UiVal)
				{
					// Every ON trace reads from the same data block. The start offset depends only
					// on the trace's format, so two ON traces with the same format and mode show
					// identical values.
					for (int TraceIdx = 0; TraceIdx < TraceMeasVector.Length; TraceIdx++)
					{
						if (TraceStateVector[TraceIdx] == TraceState.ON)
						{
							int NeededDataForOneTrace = 0;
							NeededDataForOneTrace = 2 * SweepPointN.UiVal; // 2 values: real, img

							int DataPointer = 0;

							// check point(s) to plot
							if (TraceFormatVector[TraceIdx] == TraceFormat.LogMag)
							{
								// Traces read from the second half of the block with a stride of
								// two: LogMag takes even slots starting at 2N, and Phase takes the
								// odd slot after each. For N = 3, LogMag reads 6, 8, 10 and Phase
								// reads 7, 9, 11, so data must hold at least 4N values.
								DataPointer = NeededDataForOneTrace;
							}
							if (TraceFormatVector[TraceIdx] == TraceFormat.Phase)
							{
								DataPointer = NeededDataForOneTrace + 1;
							}

							// A format other than LogMag or Phase leaves DataPointer at 0. In Data
							// modes that writes nothing, and in DataMinusReference it gives 0
							// minus the reference.
							switch (TraceDisplayModeVector[TraceIdx])
							{
								case TraceDisplayMode.Data:
									for (int PointIdx = 0; PointIdx < SweepPointN.UiVal; PointIdx++)
									{
										if (TraceFormatVector[TraceIdx] == TraceFormat.LogMag)
										{
											plotter1.YdataList[TraceIdx][PointIdx].Real = ToLogMag(data[DataPointer]);
											DataPointer += 2;
										}
										if (TraceFormatVector[TraceIdx] == TraceFormat.Phase)
										{
											plotter1.YdataList[TraceIdx][PointIdx].Real = RadianToDegree(data[DataPointer]);
											DataPointer += 2;
										}
									}
									break;

								case TraceDisplayMode.DataAndReference:
									// When no reference exists yet, it is saved before this
									// sweep's values are written into YdataList.
									if (plotter1.YrefList[TraceIdx] == null)
									{
										SaveDataToReferenceTrace(TraceIdx);
									}
									for (int PointIdx = 0; PointIdx < SweepPointN.UiVal; PointIdx++)
									{
										if (TraceFormatVector[TraceIdx] == TraceFormat.LogMag)
										{
											plotter1.YdataList[TraceIdx][PointIdx].Real = ToLogMag(data[DataPointer]);
											DataPointer += 2;
										}
										if (TraceFormatVector[TraceIdx] == TraceFormat.Phase)
										{
											plotter1.YdataList[TraceIdx][PointIdx].Real = RadianToDegree(data[DataPointer]);
											DataPointer += 2;
										}
									}
									break;

								case TraceDisplayMode.Reference:
									// In pure Reference mode the first pass only captures the
									// reference. From the next pass on, the data array is
									// overwritten with the stored reference, so the trace shows a
									// frozen curve.
									if (plotter1.YrefList[TraceIdx] == null)
									{
										SaveDataToReferenceTrace(TraceIdx);
									}
									else
									{
										for (int PointIdx = 0; PointIdx < plotter1.YdataList[TraceIdx].Length; PointIdx++)
											plotter1.YdataList[TraceIdx][PointIdx].Real = plotter1.YrefList[TraceIdx][PointIdx].Real;
									}
									break;

								case TraceDisplayMode.DataMinusReference:
									if (plotter1.YrefList[TraceIdx] == null)
									{
										SaveDataToReferenceTrace(TraceIdx);
									}
									// Each point is converted from the block and then has the
									// stored reference subtracted. Here DataPointer advances once
									// per point whatever the format.
									for (int PointIdx = 0; PointIdx < SweepPointN.UiVal; PointIdx++)
									{
										double data1 = 0;
										if (TraceFormatVector[TraceIdx] == TraceFormat.LogMag)
										{
											data1 = ToLogMag(data[DataPointer]);
										}
										if (TraceFormatVector[TraceIdx] == TraceFormat.Phase)
										{
											data1 = RadianToDegree(data[DataPointer]);
										}
										DataPointer += 2;
										
										double data2 = plotter1.YrefList[TraceIdx][PointIdx].Real;
										
										plotter1.YdataList[TraceIdx][PointIdx].Real = data1 - data2;
									}
									break;
							}

							// update marker values
							for (int MarkerIdx = 0; MarkerIdx < MARKER_PER_TRACE; MarkerIdx++)
							{
								// Selected markers are refreshed even when not enabled. A negative
								// index means the marker has not been placed on the table.
								if (markers[TraceIdx, MarkerIdx].Selected || markers[TraceIdx, MarkerIdx].Enabled)
								{
									// Any exception while reading a marker, such as an index past
									// the end of the trace array, is ignored and leaves that
									// marker's previous value and string in place.
									try
									{
										if (markers[TraceIdx, MarkerIdx].FreqVectorIdx.UiVal >= 0)
										{
											markers[TraceIdx, MarkerIdx]
												.OrdinateValue.Real = plotter1.YdataList[TraceIdx][markers[TraceIdx, MarkerIdx].FreqVectorIdx.UiVal].Real;
											markers[TraceIdx, MarkerIdx].DisplayString = GenerateMkString(TraceIdx, MarkerIdx);
										}
									}
									catch 
									{ 
										
									}
								}
							}
						}
					}
					
					// reset time taking flag
					if ((vnaStatus & 0x0001) == 0x0001)
					{
						// Bit 0 of the returned status word triggers CmdResetFlgCalTerm. It is
						// only checked after a complete block.
						CmdResetFlgCalTerm();
					}
					if (SaveDataToReferenceFlg)
					{
						// TraceSelected is one-based, as enforced by SwSettingsCheck, so
						// subtracting one gives the array index.
						SaveDataToReferenceTrace((TraceSelected - 1));
						SaveDataToReferenceFlg = false;
					}
					if (ResetReferenceFlg)
					{
						// The reset request is only cleared here; no reference is discarded by
						// this code.
						ResetReferenceFlg = false;
					}
				}
				else
				{
					// With UseHw false and no complete block, markers are still refreshed from
					// whatever the plotter currently holds, with an explicit bounds check.
					if (UseHw == false)
					{
						for (int TraceIdx = 0; TraceIdx < TraceMeasVector.Length; TraceIdx++)
						{
							if (TraceStateVector[TraceIdx] == TraceState.ON)
							{
								try
								{
									BasicCplx[] YarrTemp = plotter1.YdataList[TraceIdx];
									
									for (int MarkerIdx = 0; MarkerIdx < MARKER_PER_TRACE; MarkerIdx++)
									{
										if (markers[TraceIdx, MarkerIdx].Selected || markers[TraceIdx, MarkerIdx].Enabled)
										{
											
											if (markers[TraceIdx, MarkerIdx].FreqVectorIdx.UiVal >= 0 &&
											    markers[TraceIdx, MarkerIdx].FreqVectorIdx.UiVal < YarrTemp.Length)
											{
												markers[TraceIdx, MarkerIdx].OrdinateValue.Real = YarrTemp[markers[TraceIdx, MarkerIdx].FreqVectorIdx.UiVal].Real;
												markers[TraceIdx, MarkerIdx].DisplayString = GenerateMkString(TraceIdx, MarkerIdx);
											}
										}
									}
								}
								catch
								{
									
								}
							}
						}
					}
				}
				// The plot is refreshed on every pass, whether or not new data arrived.
				RefreshPlotCb();
				Thread.Sleep(UIRefreshTime);
			}
		}
		#endregion

		/// <summary>
		/// Creates the device folder if needed and fixes SettingFilePath. This must run before
		/// SwSettingsLoad can fall back to SettingFilePath on error.
		/// </summary>
		private void CheckSettingsDirectory()
		{
			string SettingDir = DeviceInfoHw.FolderPath;
			if (!Directory.Exists(SettingDir))
			{
				Directory.CreateDirectory(SettingDir);
			}
			SettingFilePath = Path.Combine(SettingDir, "Settings.xml");
		}

		/// <summary>
		/// Loads the SA settings tree into the form fields without validating ranges;
		/// SwSettingsCheck does that afterwards. Fields are assigned one by one, so an exception
		/// partway leaves earlier fields already changed.
		/// </summary>
		private void SwSettingsLoad(string FilePath, bool SaveOnLoadException)
		{
			try
			{
				// The false argument is passed on load, while SwSettingsSave passes true; any read
				// failure in this block lands in the catch below.
				Xmlconfig myxml = new Xmlconfig(FilePath, false);

				TraceSelected = myxml.Settings["SA"]["TRACE"]["ACTIVETRACE"].intValue;
				StartFrequency.UiVal = Convert.ToDouble(myxml.Settings["SA"]["FREQ"]["START"].floatValue);
				StopFrequency.UiVal = Convert.ToDouble(myxml.Settings["SA"]["FREQ"]["STOP"].floatValue);
				
				// TRACE1 to TRACE4 in the file map to indexes 0 to 3. The first index of RefLevel,
				// RefPosition and PointPerDiv matches the 0 or 1 suffix of the keys, and the
				// second index is the trace.
				TraceStateVector[0] = (myxml.Settings["SA"]["TRACE"]["TRACE1"]["STATE"].boolValue == true) ? TraceState.ON : TraceState.OFF;
				TraceMeasVector[0] = GetTraceMeasure(myxml.Settings["SA"]["TRACE"]["TRACE1"]["MEASURENB"].intValue);
				TraceFormatVector[0] = GetTraceFormat(myxml.Settings["SA"]["TRACE"]["TRACE1"]["FORMATNB"].intValue);
				RefLevel[0, 0].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFLEVEL0"].floatValue);
				RefPosition[0, 0].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE1"]["POSITION0"].intValue);
				PointPerDiv[0, 0].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE1"]["SCALE0"].floatValue);
				RefLevel[1, 0].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFLEVEL1"].floatValue);
				RefPosition[1, 0].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE1"]["POSITION1"].intValue);
				PointPerDiv[1, 0].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE1"]["SCALE1"].floatValue);
				TraceDisplayModeVector[0] = GetTraceDisplayMode(myxml.Settings["SA"]["TRACE"]["TRACE1"]["DISPLAYMODE"].intValue);
				// A reference curve is only read for non-Data modes. If it cannot be parsed into a
				// curve, the trace falls back to Data mode, so no mode is left needing a missing
				// reference.
				if (TraceDisplayModeVector[0] != TraceDisplayMode.Data)
				{
					plotter1.YrefList[0] = LoadRefCurveFromString(myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFDATA"].Value);
					if (plotter1.YrefList[0] == null)
					{
						TraceDisplayModeVector[0] = TraceDisplayMode.Data;
					}
				}
				
				TraceStateVector[1] = (myxml.Settings["SA"]["TRACE"]["TRACE2"]["STATE"].boolValue == true) ? TraceState.ON : TraceState.OFF;
				TraceMeasVector[1] = GetTraceMeasure(myxml.Settings["SA"]["TRACE"]["TRACE2"]["MEASURENB"].intValue);
				TraceFormatVector[1] = GetTraceFormat(myxml.Settings["SA"]["TRACE"]["TRACE2"]["FORMATNB"].intValue);
				RefLevel[0, 1].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFLEVEL0"].floatValue);
				RefPosition[0, 1].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE2"]["POSITION0"].intValue);
				PointPerDiv[0, 1].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE2"]["SCALE0"].floatValue);
				RefLevel[1, 1].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFLEVEL1"].floatValue);
				RefPosition[1, 1].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE2"]["POSITION1"].intValue);
				PointPerDiv[1, 1].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE2"]["SCALE1"].floatValue);
				TraceDisplayModeVector[1] = GetTraceDisplayMode(myxml.Settings["SA"]["TRACE"]["TRACE2"]["DISPLAYMODE"].intValue);
				if (TraceDisplayModeVector[1] != TraceDisplayMode.Data)
				{
					plotter1.YrefList[1] = LoadRefCurveFromString(myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFDATA"].Value);
					if (plotter1.YrefList[1] == null)
					{
						TraceDisplayModeVector[1] = TraceDisplayMode.Data;
					}
				}

				TraceStateVector[2] = (myxml.Settings["SA"]["TRACE"]["TRACE3"]["STATE"].boolValue == true) ? TraceState.ON : TraceState.OFF;
				TraceMeasVector[2] = GetTraceMeasure(myxml.Settings["SA"]["TRACE"]["TRACE3"]["MEASURENB"].intValue);
				TraceFormatVector[2] = GetTraceFormat(myxml.Settings["SA"]["TRACE"]["TRACE3"]["FORMATNB"].intValue);
				RefLevel[0, 2].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFLEVEL0"].floatValue);
				RefPosition[0, 2].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE3"]["POSITION0"].intValue);
				PointPerDiv[0, 2].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE3"]["SCALE0"].floatValue);
				RefLevel[1, 2].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFLEVEL1"].floatValue);
				RefPosition[1, 2].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE3"]["POSITION1"].intValue);
				PointPerDiv[1, 2].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE3"]["SCALE1"].floatValue);
				TraceDisplayModeVector[2] = GetTraceDisplayMode(myxml.Settings["SA"]["TRACE"]["TRACE3"]["DISPLAYMODE"].intValue);
				if (TraceDisplayModeVector[2] != TraceDisplayMode.Data)
				{
					plotter1.YrefList[2] = LoadRefCurveFromString(myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFDATA"].Value);
					if (plotter1.YrefList[2] == null)
					{
						TraceDisplayModeVector[2] = TraceDisplayMode.Data;
					}
				}

				TraceStateVector[3] = (myxml.Settings["SA"]["TRACE"]["TRACE4"]["STATE"].boolValue == true) ? TraceState.ON : TraceState.OFF;
				TraceMeasVector[3] = GetTraceMeasure(myxml.Settings["SA"]["TRACE"]["TRACE4"]["MEASURENB"].intValue);
				TraceFormatVector[3] = GetTraceFormat(myxml.Settings["SA"]["TRACE"]["TRACE4"]["FORMATNB"].intValue);
				RefLevel[0, 3].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFLEVEL0"].floatValue);
				RefPosition[0, 3].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE4"]["POSITION0"].intValue);
				PointPerDiv[0, 3].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE4"]["SCALE0"].floatValue);
				RefLevel[1, 3].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFLEVEL1"].floatValue);
				RefPosition[1, 3].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE4"]["POSITION1"].intValue);
				PointPerDiv[1, 3].UiVal = Convert.ToDouble(myxml.Settings["SA"]["TRACE"]["TRACE4"]["SCALE1"].floatValue);
				TraceDisplayModeVector[3] = GetTraceDisplayMode(myxml.Settings["SA"]["TRACE"]["TRACE4"]["DISPLAYMODE"].intValue);
				if (TraceDisplayModeVector[3] != TraceDisplayMode.Data)
				{
					plotter1.YrefList[3] = LoadRefCurveFromString(myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFDATA"].Value);
					if (plotter1.YrefList[3] == null)
					{
						TraceDisplayModeVector[3] = TraceDisplayMode.Data;
					}
				}
				
				BwFilterIdx.UiVal = myxml.Settings["SA"]["SETUP"]["BANDWIDTHINDEX"].intValue;
				SweepPointN.UiVal = myxml.Settings["SA"]["SETUP"]["SWEEPPOINTS"].intValue;
				SweepTime.UiVal = myxml.Settings["SA"]["SETUP"]["SWEEPTIME"].intValue;
								
				MeasPointTime.UiVal = myxml.Settings["SA"]["SETUP"]["MEASTIME"].intValue;

				string Keyword = "";
				for (int i = 0; i < TRACE_NUMBER; i++)
				{
					for (int j = 0; j < MARKER_PER_TRACE; j++)
					{
						// Marker keys join the trace and marker indexes, so trace 0, marker 2 is
						// stored under "MK02".
						Keyword = string.Format("MK{0}{1}", i, j);
						LoadMkStatusFromString(myxml.Settings["SA"]["SETUP"][Keyword].Value, i, j);
					}
				}
				UIRefreshTime = myxml.Settings["SA"]["SETUP"]["REFRESHTIME"].intValue;
				// Only the exact value "on" turns the on-screen keyboard on; any other value turns
				// it off and hides its picture box.
				if (myxml.Settings["SA"]["SETUP"]["SCREENKEYBOARD"].Value == "on")
				{
					EnableOnScreenKeyboard = true;
					pictureBoxKeyboard.Visible = true;
				}
				else
				{
					EnableOnScreenKeyboard = false;
					pictureBoxKeyboard.Visible = false;
				}
			}
			catch (Exception ex)
			{
				// when open XML file for the very first time
				if (SaveOnLoadException)
				{
					// On the first failure, the current in-memory values are written to
					// SettingFilePath (not FilePath), then loaded again once with retries
					// disabled. The values written include any fields already loaded before the
					// failure.
					SwSettingsSave(SettingFilePath);
					SwSettingsLoad(SettingFilePath, false);
				}
				else
				{
					// When retries are disabled, the error is only shown to the user and the
					// fields keep whatever was assigned before the exception.
					string errStr = "Load settings error" + "\n" + ex.Message;
					MessageBox.Show(errStr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		
		/// <summary>
		/// Writes the same key tree SwSettingsLoad reads, then saves it to FilePath. Any exception
		/// is reported in a message box and not rethrown.
		/// </summary>
		private void SwSettingsSave(string FilePath)
		{
			try
			{
				Xmlconfig myxml = new Xmlconfig(FilePath, true);

				myxml.Settings["SA"]["TRACE"]["ACTIVETRACE"].intValue = TraceSelected;
				myxml.Settings["SA"]["FREQ"]["START"].floatValue = Convert.ToSingle(StartFrequency.UiVal);
				myxml.Settings["SA"]["FREQ"]["STOP"].floatValue = Convert.ToSingle(StopFrequency.UiVal);
				// Trace states are stored as booleans, and measure and format through their
				// numbers, which are the inverse of the mappings used on load.
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["STATE"].boolValue = (TraceStateVector[0] == TraceState.ON) ? true : false;
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["MEASURENB"].intValue = GetMeasureNumber(TraceMeasVector[0]);
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["FORMATNB"].intValue = GetFormatNumber(TraceFormatVector[0]);
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFLEVEL0"].floatValue = Convert.ToSingle(RefLevel[0, 0].UiVal);
				// The cast truncates any fraction of the position toward zero.
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["POSITION0"].intValue = (int)RefPosition[0, 0].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["SCALE0"].floatValue = Convert.ToSingle(PointPerDiv[0, 0].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFLEVEL1"].floatValue = Convert.ToSingle(RefLevel[1, 0].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["POSITION1"].intValue = (int)RefPosition[1, 0].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["SCALE1"].floatValue = Convert.ToSingle(PointPerDiv[1, 0].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE1"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[0]);
				// Saving can change live state: if a non-Data trace yields an empty reference
				// string, it is switched to Data in memory, its reference is dropped, and
				// DISPLAYMODE is rewritten.
				if (TraceDisplayModeVector[0] != TraceDisplayMode.Data)
				{
					myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFDATA"].Value = GenerateRefCurveString(0);
					if (myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFDATA"].Value == "")
					{
						TraceDisplayModeVector[0] = TraceDisplayMode.Data;
						plotter1.YrefList[0] = null;
						myxml.Settings["SA"]["TRACE"]["TRACE1"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[0]);
					}
				}
				else
				{
					// Data-mode traces store an empty reference so no stale curve is saved.
					myxml.Settings["SA"]["TRACE"]["TRACE1"]["REFDATA"].Value = "";
				}
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["STATE"].boolValue = (TraceStateVector[1] == TraceState.ON) ? true : false;
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["MEASURENB"].intValue = GetMeasureNumber(TraceMeasVector[1]);
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["FORMATNB"].intValue = GetFormatNumber(TraceFormatVector[1]);
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFLEVEL0"].floatValue = Convert.ToSingle(RefLevel[0, 1].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["POSITION0"].intValue = (int)RefPosition[0, 1].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["SCALE0"].floatValue = Convert.ToSingle(PointPerDiv[0, 1].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFLEVEL1"].floatValue = Convert.ToSingle(RefLevel[1, 1].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["POSITION1"].intValue = (int)RefPosition[1, 1].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["SCALE1"].floatValue = Convert.ToSingle(PointPerDiv[1, 1].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE2"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[1]);
				if (TraceDisplayModeVector[1] != TraceDisplayMode.Data)
				{
					myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFDATA"].Value = GenerateRefCurveString(1);
					if (myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFDATA"].Value == "")
					{
						TraceDisplayModeVector[1] = TraceDisplayMode.Data;
						plotter1.YrefList[1] = null;
						myxml.Settings["SA"]["TRACE"]["TRACE2"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[1]);
					}
				}
				else
				{
					myxml.Settings["SA"]["TRACE"]["TRACE2"]["REFDATA"].Value = "";
				}
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["STATE"].boolValue = (TraceStateVector[2] == TraceState.ON) ? true : false;
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["MEASURENB"].intValue = GetMeasureNumber(TraceMeasVector[2]);
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["FORMATNB"].intValue = GetFormatNumber(TraceFormatVector[2]);
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFLEVEL0"].floatValue = Convert.ToSingle(RefLevel[0, 2].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["POSITION0"].intValue = (int)RefPosition[0, 2].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["SCALE0"].floatValue = Convert.ToSingle(PointPerDiv[0, 2].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFLEVEL1"].floatValue = Convert.ToSingle(RefLevel[1, 2].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["POSITION1"].intValue = (int)RefPosition[1, 2].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["SCALE1"].floatValue = Convert.ToSingle(PointPerDiv[1, 2].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE3"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[2]);
				if (TraceDisplayModeVector[2] != TraceDisplayMode.Data)
				{
					myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFDATA"].Value = GenerateRefCurveString(2);
					if (myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFDATA"].Value == "")
					{
						TraceDisplayModeVector[2] = TraceDisplayMode.Data;
						plotter1.YrefList[2] = null;
						myxml.Settings["SA"]["TRACE"]["TRACE3"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[2]);
					}
				}
				else
				{
					myxml.Settings["SA"]["TRACE"]["TRACE3"]["REFDATA"].Value = "";
				}
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["STATE"].boolValue = (TraceStateVector[3] == TraceState.ON) ? true : false;
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["MEASURENB"].intValue = GetMeasureNumber(TraceMeasVector[3]);
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["FORMATNB"].intValue = GetFormatNumber(TraceFormatVector[3]);
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFLEVEL0"].floatValue = Convert.ToSingle(RefLevel[0, 3].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["POSITION0"].intValue = (int)RefPosition[0, 3].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["SCALE0"].floatValue = Convert.ToSingle(PointPerDiv[0, 3].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFLEVEL1"].floatValue = Convert.ToSingle(RefLevel[1, 3].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["POSITION1"].intValue = (int)RefPosition[1, 3].UiVal;
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["SCALE1"].floatValue = Convert.ToSingle(PointPerDiv[1, 3].UiVal);
				myxml.Settings["SA"]["TRACE"]["TRACE4"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[3]);
				if (TraceDisplayModeVector[3] != TraceDisplayMode.Data)
				{
					myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFDATA"].Value = GenerateRefCurveString(3);
					if (myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFDATA"].Value == "")
					{
						TraceDisplayModeVector[3] = TraceDisplayMode.Data;
						plotter1.YrefList[3] = null;
						myxml.Settings["SA"]["TRACE"]["TRACE4"]["DISPLAYMODE"].intValue = Convert.ToInt32(TraceDisplayModeVector[3]);
					}
				}
				else
				{
					myxml.Settings["SA"]["TRACE"]["TRACE4"]["REFDATA"].Value = "";
				}

				myxml.Settings["SA"]["SETUP"]["BANDWIDTHINDEX"].intValue = BwFilterIdx.UiVal;
				myxml.Settings["SA"]["SETUP"]["SWEEPPOINTS"].intValue = SweepPointN.UiVal;
				myxml.Settings["SA"]["SETUP"]["SWEEPTIME"].intValue = SweepTime.UiVal;
				
				myxml.Settings["SA"]["SETUP"]["MEASTIME"].intValue = MeasPointTime.UiVal;
				
				string Keyword = "";
				for (int i = 0; i < TRACE_NUMBER; i++)
				{
					for (int j = 0; j < MARKER_PER_TRACE; j++)
					{
						Keyword = string.Format("MK{0}{1}", i, j);
						// Same key scheme as on load, so each trace and marker pair maps to one
						// entry.
						myxml.Settings["SA"]["SETUP"][Keyword].Value = GenerateMkStatusString(i, j);
					}
				}
				
				myxml.Settings["SA"]["SETUP"]["REFRESHTIME"].intValue = UIRefreshTime;
				if (EnableOnScreenKeyboard)
				{
					myxml.Settings["SA"]["SETUP"]["SCREENKEYBOARD"].Value = "on";
				}
				else
				{
					myxml.Settings["SA"]["SETUP"]["SCREENKEYBOARD"].Value = "off";
				}

				// Nothing reaches disk until this call, so an exception earlier in the method
				// leaves the file unchanged.
				myxml.Save(FilePath);
			}
			catch (Exception ex)
			{
				string errStr = "Save settings error" + "\n" + ex.Message;
                MessageBox.Show(errStr, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		#region use knob/use hw
		/// <summary>
		/// Returns whether the USEKNOB entry equals 1, defaulting to true. On a read failure it
		/// writes a file with the value 1 and reads once more. So the result is false only when the
		/// file is read and holds a value other than 1.
		/// </summary>
		private bool LoadUseKnobStatus(bool retry = true)
		{
			bool useknobenable = true;

			string FolderPath = DeviceInfoHw.FolderPath;
			string UseKnobPath = Path.Combine(FolderPath, "Kn00.xml");
			try
			{
				// The file name and key differ from the hardware flag below, but the fallback
				// logic is identical.
				Xmlconfig myxml = new Xmlconfig(UseKnobPath, false);
				useknobenable = myxml.Settings["USEKNOB"].intValue == 1;
			}
			catch (Exception)
			{
				// The retry flag limits this to one rewrite and one re-read, which prevents
				// endless recursion if the file stays unreadable.
				if (retry)
				{
					SaveUseKeyboardStatus();
					useknobenable = LoadUseKnobStatus(false);
				}
			}
			return useknobenable;
		}
		/// <summary>
		/// Works the same way for the USEHW entry in Kn01.xml: any failure to read ends in true.
		/// </summary>
		private bool LoadUseHwStatus(bool retry = true)
		{
			bool UseHwVar = true;

			string FolderPath = DeviceInfoHw.FolderPath;
			string UseHwPath = Path.Combine(FolderPath, "Kn01.xml");
			try
			{
				Xmlconfig myxml = new Xmlconfig(UseHwPath, false);
				UseHwVar = myxml.Settings["USEHW"].intValue == 1;
			}
			catch (Exception)
			{
				if (retry)
				{
					SaveUseHwStatus();
					UseHwVar = LoadUseHwStatus(false);
				}
			}
			return UseHwVar;
		}

		/// <summary>
		/// Always writes 1 to USEKNOB, so the fallback in LoadUseKnobStatus can only produce true.
		/// </summary>
		private void SaveUseKeyboardStatus()
		{
			string FolderPath = DeviceInfoHw.FolderPath;
			string UseKnobPath = Path.Combine(FolderPath, "Kn00.xml");
			try
			{
				Xmlconfig myxml = new Xmlconfig(UseKnobPath, true);
				myxml.Settings["USEKNOB"].intValue = 1;
				myxml.Save(UseKnobPath);
			}
			catch (Exception ex)
			{
				string errStr = string.Format("SaveUseKeyboardStatus error:\n{0}", ex.Message);
				MessageBox.Show(errStr);
			}
		}
		/// <summary>
		/// Always writes 1 to USEHW in Kn01.xml, mirroring SaveUseKeyboardStatus.
		/// </summary>
		private void SaveUseHwStatus()
		{
			string FolderPath = DeviceInfoHw.FolderPath;
			string UseHwPath = Path.Combine(FolderPath, "Kn01.xml");
			try
			{
				Xmlconfig myxml = new Xmlconfig(UseHwPath, true);
				myxml.Settings["USEHW"].intValue = 1;
				myxml.Save(UseHwPath);
			}
			catch (Exception ex)
			{
				string errStr = string.Format("SaveUseHwStatus error:\n{0}", ex.Message);
				MessageBox.Show(errStr);
			}
		}
		#endregion
		
		/// <summary>
		/// Resets out-of-range loaded settings to defaults. This is meant to run after
		/// SwSettingsLoad, since the loader itself checks no ranges.
		/// </summary>
		private void SwSettingsCheck()
		{
			// The active trace is one-based and must lie between 1 and TRACE_NUMBER.
			if ((TraceSelected <= 0) || (TraceSelected > TRACE_NUMBER))
			{
				TraceSelected = 1;
			}
			// Start and stop are checked separately against MinFreq and MaxFreq. Each one alone
			// falls back to its default.
			if (StartFrequency.UiVal < MinFreq ||
				StartFrequency.UiVal > MaxFreq)
			{
				StartFrequency.UiVal = StartFrequencyDefault;
			}
			if (StopFrequency.UiVal < MinFreq ||
				StopFrequency.UiVal > MaxFreq)
			{
				StopFrequency.UiVal = StopFrequencyDefault;
			}
			// Both values in range but in the wrong order, such as start 500 and stop 100, reset
			// both to their defaults rather than swapping them.
			if (StartFrequency.UiVal >= StopFrequency.UiVal)
			{
				StartFrequency.UiVal = StartFrequencyDefault;
				StopFrequency.UiVal = StopFrequencyDefault;
			}
			
			// Each of the four traces is checked by index 0 to 3, matching TRACE1 to TRACE4 in the
			// file.
			CheckTraces(0);
			CheckTraces(1);
			CheckTraces(2);
			CheckTraces(3);

			// The bandwidth index must address an entry of FilterBwPreset; anything outside falls
			// back to the first preset.
			if (BwFilterIdx.UiVal < 0 || BwFilterIdx.UiVal >= FilterBwPreset.Length)
			{
				BwFilterIdx.UiVal = 0;
			}
		}
	}
}
