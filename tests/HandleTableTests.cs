using System.Collections.Generic;
using App.Native;
using Xunit;

namespace Tests
{
    public class HandleTableTests
    {
        // Registering on while every id is in use must keep answering 0 (IoChannel then holds no
        // handle), not let the last id wrap to a negative index.
        [Fact]
        public void RegisterAnswersZeroWhileFull()
        {
            var handles = new List<int>();
            try
            {
                for (int i = 0; i < 0x10000; i++)
                {
                    int handle = HandleTable.Register(1);
                    if (handle != 0)
                    {
                        handles.Add(handle);
                    }
                }
                Assert.True(handles.Count <= 0x4e1f);
            }
            finally
            {
                foreach (int handle in handles)
                {
                    HandleTable.Unregister(handle);
                }
            }
        }
    }
}
