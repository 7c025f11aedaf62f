/*
 * Declares two void delegate types, one taking a string, one a bool.
 */
using System;

namespace AppvGenWpf.Delegates
{
    static class Delegates
    {
        public delegate void OneString(String str);
        public delegate void SetBool(bool i);
    }
}
