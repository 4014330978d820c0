/*
 * Single-method contract, TestMe, for objects that can run a test.
 */
using UnityEngine;

public interface ITestable
{
    void TestMe();
}
