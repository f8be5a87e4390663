// Replacement of the bank's server (stubs/BankServer): the program; listens on 127.0.0.1 only, port
// from --urls or the first argument (default 5080). Its console takes "me2me LOGIN BANKID SUM": another bank
// asks the client for a Me2Me pull transfer; the app's answer is printed when it comes.
await Stubs.Bank.BankServer.RunAsync(args);
