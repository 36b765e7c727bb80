/*
 * Moves points apart in place so that clusters closer than minDistance are spread onto small
 * grids. Each pass compares every pair, in approximate meters for lat/long input, and merges close
 * points into numbered groups. It then re-lays each group touched in that pass as a square grid
 * centred on the group's original centroid. Passes repeat until one changes no group, and then the
 * new positions are written back into the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaRix.GIS
{
	public class PointSpacer
	{
		private class PointInfo
		{
			public int groupNo;
			public Point2D pntOrg;
			public Point2D pntNew;

			public PointInfo(Point2D orgPoint)
			{
				groupNo = 0;
				pntOrg = new Point2D(orgPoint.X, orgPoint.Y);
				pntNew = new Point2D(orgPoint.X, orgPoint.Y);
			}
		}
		private class Edge<T1, T2>
		{
			public Edge() : base() { }

			public Edge(T1 item1, T2 item2)
			{
				this.Item1 = item1;
				this.Item2 = item2;
			}
			public T1 Item1 { get; set; }
			public T2 Item2 { get; set; }
		}





		public static void MakeSpace(Point2D[] points, bool pointsAreLatLong, double minDistance)
		{
			double summ = 0.0;

			// PointInfo is a class, so edits through loop variables change the array entries; its
			// two Point2D fields are separate struct copies.
			PointInfo[] pntInfos = new PointInfo[points.Length];

			for (int i = 0; i < points.Length; ++i)
			{
				pntInfos[i] = new PointInfo(points[i]);
				summ += points[i].Y;
			}

			summ /= points.Length;

			// yLatSpacer holds meters per latitude degree and scales Y, and xLonSpacer holds meters
			// per longitude degree at the mean latitude and scales X.
			double yLatSpacer = pointsAreLatLong ? Point2D.GetApproxMetersPerLatitude() : 1.0; // Approxim
			double xLonSpacer = pointsAreLatLong ? Point2D.GetApproxMetersPerLongitude(summ) : 1.0;  // // Approxim

			double maxDistanceSquared = minDistance * minDistance;

			// Assign groupNo
			int groupCount = 1;

			while (true)
			{
				// Holds the group numbers changed in this pass; a group merged into another is
				// removed, so only the surviving number is re-laid.
				HashSet<int> groupNoToMergeFrom = new HashSet<int>();
				for (int i = 0; i < pntInfos.Length - 1; ++i)
				{
					for (int j = i + 1; j < pntInfos.Length; ++j)
					{
						double iToJDistanceLonX = (pntInfos[i].pntNew.X - pntInfos[j].pntNew.X) * xLonSpacer; // Approxim
						double iToJDistanceLatY = (pntInfos[i].pntNew.Y - pntInfos[j].pntNew.Y) * yLatSpacer; // Approxim

						double iToJDistanceSquared = iToJDistanceLonX * iToJDistanceLonX + iToJDistanceLatY * iToJDistanceLatY;

						if (iToJDistanceSquared < maxDistanceSquared)
						{
							int groupNo = Math.Max(pntInfos[i].groupNo, pntInfos[j].groupNo);

							int groupNoMergeFrom = Math.Min(pntInfos[i].groupNo, pntInfos[j].groupNo);

							// Pairs already in the same non-zero group are skipped, which lets the
							// loop end once no new merges happen.
							if (groupNoMergeFrom == 0 || // No need to merge
								groupNoMergeFrom != groupNo) // Already merged
							{
								// If both points were ungrouped they get a new number; otherwise
								// the larger group number survives and the smaller group's members
								// are renumbered into it.
								if (groupNo == 0)
									groupNo = groupCount++;

								if (groupNoMergeFrom > 0)
									groupNoToMergeFrom.Remove(groupNoMergeFrom);

								groupNoToMergeFrom.Add(groupNo);

								pntInfos[i].groupNo = groupNo;
								pntInfos[j].groupNo = groupNo;


								if (groupNoMergeFrom > 0)
								{
									foreach (var pntInfo in pntInfos.Where(pntInfoTmp => pntInfoTmp.groupNo == groupNoMergeFrom))
									{
										pntInfo.groupNo = groupNo;
									}
								}
							}
						}
					}
				}

				// Check if update is needed

				if (!groupNoToMergeFrom.Any())
					break;


				foreach (var groupNo in groupNoToMergeFrom)
				{
					int[] iPntIndexes = pntInfos.Select((pntInfo, index) => new { pntInfo, index }).Where(p => p.pntInfo.groupNo == groupNo).Select(p => p.index).OrderBy(i => i).ToArray();

					var groupCenter = new Point2D(0.0, 0.0);
					foreach (var pntIdx in iPntIndexes)
					{
						groupCenter.X += pntInfos[pntIdx].pntOrg.X;
						groupCenter.Y += pntInfos[pntIdx].pntOrg.Y;
					}

					groupCenter.X /= iPntIndexes.Length;
					groupCenter.Y /= iPntIndexes.Length;

					// Row length is the ceiling of the square root of the group size: 5 points
					// give 3 per row, filled as rows of 3 and 2.
					int rowLength = (int)(Math.Ceiling(Math.Sqrt(iPntIndexes.Length)) + 0.5);
					int curX = 0, curY = 0;

					var newGroupCenter = new Point2D();

					// The lowest-index member is placed first at offset (0,0), so the anchor it
					// provides does not move while the grid is built. Columns step toward larger X
					// and rows toward smaller Y, 1.01 times minDistance apart, converted back to
					// degrees.
					var firstPntInfo = pntInfos[iPntIndexes[0]];
					foreach (var pntIdx in iPntIndexes)
					{
						var pntInfo = pntInfos[pntIdx];
						pntInfo.pntNew.X = firstPntInfo.pntNew.X + curX * minDistance * 1.01 / xLonSpacer; // Approxim
						pntInfo.pntNew.Y = firstPntInfo.pntNew.Y - curY * minDistance * 1.01 / yLatSpacer; // Approxim
						newGroupCenter.X += pntInfo.pntNew.X;
						newGroupCenter.Y += pntInfo.pntNew.Y;

						if (++curX == rowLength)
						{
							curX = 0;
							curY++;
						}
					}

					newGroupCenter.X /= iPntIndexes.Length;
					newGroupCenter.Y /= iPntIndexes.Length;

					// Shifts the whole grid so its centroid equals the centroid of the members'
					// original positions.
					foreach (var pntIdx in iPntIndexes)
					{
						var pntInfo = pntInfos[pntIdx];
						pntInfo.pntNew.X += groupCenter.X - newGroupCenter.X;
						pntInfo.pntNew.Y += groupCenter.Y - newGroupCenter.Y;
					}


				}
			}

			for (int i = 0; i < points.Length; ++i)
			{
				// Point2D is a struct, so the array element is updated in place through indexing.
				points[i].SetPoint(pntInfos[i].pntNew.X, pntInfos[i].pntNew.Y);
			}
		}
	}
}
