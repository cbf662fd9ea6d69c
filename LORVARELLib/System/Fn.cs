// The library's own delegate names. They live in the global namespace: the game's files use them
// with or without `using System;` (tlpiab/PurchaseResult.cs and IAPStateStorage.cs have none).
public delegate R Fn<out R>();
public delegate R Fn<in A, out R>(A a);
public delegate R Fn<in A1, in A2, out R>(A1 a1, A2 a2);

public delegate void Act<in A>(A a);
public delegate void Act<in A1, in A2>(A1 a1, A2 a2);
