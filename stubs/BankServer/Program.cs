// Replacement of the bank's server (stubs/BankServer): the program; listens on 127.0.0.1 only, port
// from --urls or the first argument (default 5080).
await Stubs.Bank.BankServer.RunAsync(args);
