/*
 * Tests MemoryModule as a case-insensitive store of named, typed MemoryParameter elements, and the
 * As methods of MemoryParameter, which return stored values without converting them.
 */
using System;
using System.Collections.Generic;
using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;
using Xunit;

namespace TALLENEX.GalveVo.Framework.LogicEngine.Memory.Tests
{
    public class MemoryModuleTests
    {
        [Fact]
        public void NamesMatchIgnoringCaseAndKeepFirstSpelling()
        {
            var memory = new MemoryModule();
            memory.SetElement("Rate", ResultType.Number, 1.5m);
            // Setting "RATE" replaces the type and value stored under "Rate", but the element
            // keeps its first spelling as Name.
            memory.SetElement("RATE", ResultType.String, "high");

            Assert.True(memory.Contains("rate"));
            var element = memory.GetElement("rAtE");
            Assert.Equal("Rate", element.Name);
            Assert.Equal(ResultType.String, element.DataType);
            Assert.Equal("high", element.AsString());

            // Remove also ignores case. Afterwards GetElement throws KeyNotFoundException rather
            // than returning null.
            memory.Remove("RATE");
            Assert.False(memory.Contains("Rate"));
            Assert.Throws<KeyNotFoundException>(() => memory.GetElement("Rate"));
        }

        [Fact]
        public void GetElementHandsOutACopyOfTheWrapper()
        {
            var memory = new MemoryModule();
            memory.SetElement("Count", ResultType.Number, 1m);

            var copy = memory.GetElement("Count");
            // Changing the returned copy leaves the stored value at 1.
            copy.Value = 99m;

            Assert.Equal(1m, memory.GetElement("Count").AsNumber());
        }
    }

    public class MemoryParameterTests
    {
        [Fact]
        public void AsMethodsReturnTheStoredValueOfTheirType()
        {
            var date = new DateTime(2020, 1, 31);
            var list = new List<object> { 1, "a" };

            Assert.Equal(2.5m, new MemoryParameter("n", ResultType.Number, 2.5m).AsNumber());
            Assert.Equal(date, new MemoryParameter("d", ResultType.Date, date).AsDateTime());
            Assert.True(new MemoryParameter("b", ResultType.Logical, true).AsLogical());
            Assert.Same(list, new MemoryParameter("l", ResultType.List, list).AsList());
        }

        [Fact]
        public void AsMethodsDoNotConvertOtherTypes()
        {
            // The As methods cast without converting, so a Number must hold a decimal (an int 3
            // fails), a Logical a bool (the string "true" fails) and a List a List<object> (a
            // List<string> fails).
            Assert.Throws<InvalidCastException>(() => new MemoryParameter("n", ResultType.Number, 3).AsNumber());
            Assert.Throws<InvalidCastException>(() => new MemoryParameter("b", ResultType.Logical, "true").AsLogical());
            Assert.Throws<InvalidCastException>(() => new MemoryParameter("l", ResultType.List, new List<string>()).AsList());
        }
    }
}
