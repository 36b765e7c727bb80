/*
 * Loads a tab-separated table that links each road id to a road number, an HP number, an optional
 * municipality code, and start and end meter values, then answers lookups from it. ReadHPFile
 * fills two tables: one keyed by road id, and one keyed by the combined municipality, road and HP
 * text that lists every row sharing that key. GetHPData finds rows by either key, and
 * DistanceFromHP interpolates a meter value along one road. Lookups return null until a file has
 * been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CytaRix.GIS
{
	public class HPData
	{
		public int RoadMapId { get; set; }
		public string MunicipalityCode { get; set; }
		public string RoadNumber { get; set; }
		public string HPNumber { get; set; }
		public int MeterFromHPStart { get; set; }
		public int MeterFromHPEnd { get; set; }
	}

	public class HPDataHandler
	{
		private const string HP_FILE_HEADER_TYPE = "HP File";
		private const int HP_FILE_VERSION = 2;

		private System.Collections.Hashtable htRoadIdToHPData = new System.Collections.Hashtable();
		private System.Collections.Hashtable htRoadAndHPToHPDatas = new System.Collections.Hashtable();
		private bool bInitialized = false;

		/// <summary>
		/// The file is tab-separated and ASCII: the header "HP File"&lt;tab&gt;version, then one
		/// ignored line, then one row per road. Version 2 adds the municipality column. Returns
		/// false on a bad header, but a malformed row throws.
		/// </summary>
		public bool ReadHPFile(string strFilePath)
		{
			StreamReader sr = null;

			try
			{
				sr = new StreamReader(strFilePath, Encoding.ASCII);
			}
			catch (Exception)
			{
				return false;
			}
			using StreamReader srFile = sr;

			string strInput = sr.ReadLine();
			string[] pcData = (strInput ?? "").Split('\t');

			if (pcData.Length == 0 || pcData[0] != HP_FILE_HEADER_TYPE)
				return false;

			int iVersion = 0;
			try
			{
				// A header with no tab leaves pcData[1] out of range, and the catch turns that
				// into false.
				iVersion = Convert.ToInt32(pcData[1]);
				if (iVersion < 1 || iVersion > HP_FILE_VERSION)
					return false;
			}
			catch { return false; }

			// Conversion succeeded - skip second line
			sr.ReadLine();

			string strRoadId, strMunicipalityCode, strRoadNumber, strHPNumber, strHPMeterStart, strHPMeterEnd;
			int iRoadId;
			int iHPMeterStart;
			int iHPMeterEnd;
			while (sr.Peek() >= 0)
			{
				strInput = sr.ReadLine();
				// Rows are not length-checked, so too few columns or a non-numeric id throws;
				// earlier rows stay added and bInitialized stays false.
				string[] strData = strInput.Split('\t');

				int iCurrent = 0;
				strRoadId = strData[iCurrent++];
				if (iVersion > 1)
					strMunicipalityCode = strData[iCurrent++];
				else
					strMunicipalityCode = "";
				strRoadNumber = strData[iCurrent++];
				strHPNumber = strData[iCurrent++];
				strHPMeterStart = strData[iCurrent++];
				strHPMeterEnd = strData[iCurrent++];

				iRoadId = System.Convert.ToInt32(strRoadId);
				System.Globalization.NumberFormatInfo p_cInfo = new System.Globalization.NumberFormatInfo();
				// Meter values use a comma as the decimal separator and are rounded to int; for
				// example, "12,6" reads as 12.6 and becomes 13.
				p_cInfo.NumberDecimalSeparator = ",";
				iHPMeterStart = System.Convert.ToInt32(System.Convert.ToDouble(strHPMeterStart, p_cInfo));
				iHPMeterEnd = System.Convert.ToInt32(System.Convert.ToDouble(strHPMeterEnd, p_cInfo));

				HPData cHPData = new HPData();
				{
					cHPData.RoadMapId = iRoadId;
					cHPData.MunicipalityCode = strMunicipalityCode;
					cHPData.RoadNumber = strRoadNumber;
					cHPData.HPNumber = strHPNumber;
					cHPData.MeterFromHPStart = iHPMeterStart;
					cHPData.MeterFromHPEnd = iHPMeterEnd;

				}
				// Hashtable.Add throws on a road id that is already present.
				htRoadIdToHPData.Add(iRoadId, cHPData);

				// A vertical tab joins the three parts and spaces are removed, so "A 1" and "A1"
				// give the same key; the lookup builds its key the same way.
				string strRoadAndHP = strMunicipalityCode + "\v" + strRoadNumber + "\v" + strHPNumber;
				strRoadAndHP = strRoadAndHP.Replace(" ", "");
				if (htRoadAndHPToHPDatas[strRoadAndHP] != null)
				{
					((System.Collections.Generic.List<HPData>)htRoadAndHPToHPDatas[strRoadAndHP]).Add(cHPData);
				}
				else
				{
					System.Collections.Generic.List<HPData> lstHPData = new System.Collections.Generic.List<HPData>();
					lstHPData.Add(cHPData);
					htRoadAndHPToHPDatas.Add(strRoadAndHP, lstHPData);
				}
			}

			bInitialized = true;

			return true;
		}

		public HPData GetHPData(int iRoadMapId)
		{
			if (htRoadIdToHPData[iRoadMapId] != null)
				return (HPData)htRoadIdToHPData[iRoadMapId];
			return null;
		}

		public List<HPData> GetHPData(string strMunicipalityCode, string strRoadNumber, string strHPNumber, int iHPMeters)
		{
			List<HPData> lstData = new List<HPData>();
			string strRoadAndHP = strMunicipalityCode + "\v" + strRoadNumber + "\v" + strHPNumber;
			strRoadAndHP = strRoadAndHP.Replace(" ", "");
			if (htRoadAndHPToHPDatas[strRoadAndHP] != null)
			{
				foreach (HPData cHPData in (List<HPData>)htRoadAndHPToHPDatas[strRoadAndHP])
				{
					// Matches ranges in either direction: with start 100 and end 200, values 100
					// to 199 match; with start 200 and end 100, values 101 to 200 match.
					if (cHPData.MeterFromHPStart <= iHPMeters && iHPMeters < cHPData.MeterFromHPEnd ||
						cHPData.MeterFromHPEnd < iHPMeters && iHPMeters <= cHPData.MeterFromHPStart)
					{
						lstData.Add(cHPData);
					}
				}
			}
			// An empty result is returned as null rather than as an empty list.
			if (lstData.Count == 0)
				return null;
			return lstData;
		}

		public bool IsInitialized
		{
			get
			{
				return bInitialized;
			}
		}

		public static int DistanceFromHP(float fRoadLength, HPData hpData, double dfDistanceFromFirstNode)
		{
			if (fRoadLength <= 0)
			{
				throw new System.ArgumentException("Can't calculate distance from HP. Invalid Road length");
			}
			if (hpData == null)
			{
				throw new System.ArgumentException("Can't calculate distance from HP. Invalid hpData");
			}

			// Linear interpolation: road length 50, start 100, end 200 and 25 m from the first
			// node give 100 + round(0.5 × 100) = 150.
			return hpData.MeterFromHPStart + (int)Math.Round(dfDistanceFromFirstNode / fRoadLength * (hpData.MeterFromHPEnd - hpData.MeterFromHPStart));


		}
	}
}
