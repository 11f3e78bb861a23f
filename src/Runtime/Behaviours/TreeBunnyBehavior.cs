/*
 * Declares empty Start and Update on top of BunnyBehavior.
 */
using UnityEngine;

public class TreeBunnyBehavior : BunnyBehavior
{
    private void Start()
    {
        
    }
    private void Update()
    {
        
    }




}
