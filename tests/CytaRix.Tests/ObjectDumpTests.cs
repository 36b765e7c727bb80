/*
 * Checks the text that ObjectDumpFull and ObjectDumpMini produce. The full dump starts with a
 * "Type:" line, writes one "Name = value" line per member with fields before properties, indents
 * nested members and list items by two spaces, and expands them only down to the given depth. Once
 * a class is marked DumpSpecifiedMembersOnly, the Dump attributes choose which members appear and
 * how they look. The mini dump puts simple values on one line.
 */
using System;
using System.Collections.Generic;
using CytaRix.Reflection;
using Xunit;

public class ObjectDumpTests
{
    public class Vehicle
    {
        public string Reg = "ABC\n123";
        public int Seats { get; set; } = 4;
        public List<int> Trips = new List<int> { 3, 5 };
        public Driver Driver = new Driver();
    }

    public class Driver
    {
        public string Name = "Åsa";
        /// <summary>
        /// A getter that throws is shown as "(threw an exception)" and the dump goes on.
        /// </summary>
        public string Bad { get { throw new InvalidOperationException(); } }
    }

    [DumpSpecifiedMembersOnly]
    public class Marked
    {
        [Dump] public int Shown = 1;
        public int Hidden = 2;
        [DumpEnumerable(ShowItemNumbers = false)] public int[] Items = { 7, 8 };
        [DumpIgnore] public int Ignored = 3;
        [DumpObject(SubLevel = 1)] public Driver Driver = new Driver();   // for Driver's members only
    }

    [DumpSpecifiedMembersOnly]
    public class Station
    {
        [Dump] public string Code = "OSL-3";
        /// <summary>
        /// Plough.Station is never set, so the Station and Plough reference loop ends in "(null)"
        /// one level down.
        /// </summary>
        [DumpObject] public Plough Plough = new Plough();
    }

    [DumpSpecifiedMembersOnly]
    public class Plough
    {
        [Dump] public string Id = "PL-12";
        [DumpObject] public Station Station;
    }

    [Fact]
    public void FullDumpExpandsMembersToTheGivenDepth()
    {
        string full = new ObjectDumpFull(new Vehicle(), true, false, 2).ToString();

        // The newline inside Reg is escaped as \n, so each member stays on its own line.
        Assert.Equal("Type: Vehicle\r\nReg = ABC\\n123\r\nTrips = System.Collections.Generic.List`1[System.Int32]\r\n  0: 3\r\n  1: 5\r\n"
            + "Driver = ObjectDumpTests+Driver\r\n  Name = Åsa\r\n  Bad = (threw an exception)\r\nSeats = 4\r\n", full);
        // At depth 0 the list shows only its count, and Driver shows only its type name.
        Assert.Contains("(count = 2)\r\nDriver = ObjectDumpTests+Driver\r\nSeats", new ObjectDumpFull(new Vehicle(), true, false, 0).ToString());
    }

    [Fact]
    public void MiniDumpIsOneLineOfValues()
    {
        // The mini dump leaves out the list and the nested Driver and keeps the simple values
        // only.
        Assert.Equal("Reg = ABC\\n123, Seats = 4", new ObjectDumpMini(new Vehicle()).ToString());
        // The true argument puts item numbers in front of array elements.
        Assert.Equal("0: a, 1: b", new ObjectDumpMini(new[] { "a", "b" }, true).ToString());
    }

    [Fact]
    public void DumpAttributesChooseTheMembers()
    {
        // Hidden and Ignored are left out, and Items without item numbers is written as one
        // indented, comma-separated line.
        Assert.Equal("Type: Marked\r\nShown = 1\r\nItems =\r\n  7, 8\r\n", new ObjectDumpFull(new Marked()).ToString());
        // one level down, each member's own attributes still apply
        Assert.Equal("Type: Station\r\nCode = OSL-3\r\nPlough =\r\n  Id = PL-12\r\n  Station = (null)\r\n",
            new ObjectDumpFull(new Station()).ToString());
    }
}
