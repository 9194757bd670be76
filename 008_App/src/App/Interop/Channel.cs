namespace App.Interop {
internal enum Channel {
    Alpha = 0,
    Beta = 1,
    Gamma = 2,
    Delta = 3,
    Epsilon = 4,
    Zeta = 5,
    Eta = 6,
    Theta = 7,
    Iota = 8,
    Kappa = 9,
    Lambda = 10,
    Mu = 11,
}
}
