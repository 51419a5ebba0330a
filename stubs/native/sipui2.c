/* Stand-in for the vendor library sipui2.dll, which sipuicom.dll depends on: empty, since the stand-in sipuicom.dll talks to stubs/StubServer without it. */
