/*
 * Four behaviour-tree actions written as iterator methods, each logging its name and yielding
 * React node results. One fails once, one continues while go is set, and two repeat forever.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class testclass : MonoBehaviour
{

public bool	go;

public IEnumerable    Action1()
 {
	 Debug.Log("Action1");
     yield return React.NodeResult.Failure;
 }

 public IEnumerable    Action2()
{
	Debug.Log("Action2");
	while (go)
	     yield return React.NodeResult.Continue;
}
 public IEnumerable    Action3()
{
	Debug.Log("Action3");
	while (true)
	     yield return React.NodeResult.Success;
}
 public IEnumerable    Action4()
{
	Debug.Log("Action4");
	while (true)
	     yield return React.NodeResult.Failure;
}
 
}
