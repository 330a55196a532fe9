/*
 * Delegate signatures for native callbacks receiving IntPtr handles and integer parameters.
 */
using System;

public delegate void F_LCEVENT(IntPtr hEvent);
public delegate void F_REDRAW(IntPtr hLcWnd, int Elapsed);
public delegate void F_WAITPOINT(int FuncPrm, IntPtr hLcWnd);
