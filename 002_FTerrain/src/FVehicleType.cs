/*
 * Declares the vehicle categories matched against FVehicleInfo.vehicleType and the classes matched
 * against vehicleClass and subClasses. Values are implicit, counted from 0 by declaration
 * position, so inserting or reordering members changes the number each name stands for in any
 * stored data.
 */
using UnityEngine;


public enum FVehicleType {
    Car,
    Track,
    Buggy,
    Train,
    Aycce,
    Crosskart,
    Any
}


public enum FVehicleClass {
    /// <summary>
    /// All, Newest and MostPlayed are query selectors: FVehicleHandler.GetVehicles turns them into
    /// whole-catalogue, newest-first or most-used lists instead of matching them against a
    /// vehicle's class.
    /// </summary>
    All,
    Newest,
    MostPlayed,
    MiniCooper,
    TataSafari,
    Innova,
    i20,

    AudiQ7,
    Fortuner,
    RangeRover,
    LandCruiser,

    BuggyOnboa,
    Mahindra,
    MaruthiSUzuki,

    BMWCrosskart,
    AudiCrosskart,

    CrossPink,
    CrossBlue,

    Shinkansen,
    PoolExpress,

    ToutoN,
    ToutoC,
    ToutoE,

    MarutiZen,
    IndicaV2,
    IndicaV4,
    Indigo,
    SantroGreen,
    StingRay,
    SantroXingR,
    GrandI10,
    CorollaAltis,
    AudiSportsCar,
    CeleroBlue,
    CeleroPink,
    CeleroYellow,
    HyundaiEonPink,
    HyundaiEonBlue,
    HyundaiEonYellow,
    Swift,
    Nano,
    Alto,
    InnovaXBlue,
    Verito,
    HyundaiCre,
    NewInnova,
    SwiftDzr,
    Zen,
    WagonR,
    Nano2,
    Octavia,
    Verna,
    Scorpio,
    Accent,
    Amoeba,
    CeleroAC,
    CeleroPL,
    Alpha,
    Hyundai130,
    Xuv300,
    XuvW8,
    Bluebird,
    Redbird,
    TataNano,
    Innova2016,
    SportsCar,
    Zigma,
    Palio,
    Eco,
    Ritz,
    Santa,
    Polo,
    Nemo,
    HyundaiSportCar,
    Verna2010,
    Dezire,
    Ambassador,
    BMWCar,
    SwiftNitro,
    Duster,
    Dodge,
    Triber,
    Vento,
    Kodiaq,
    Civic,
    Jazz,
    City,
    RollsRoyce,
    RollsRoycePhantom,
    Chiron,
    Superb,
    HoldenCrew,
    HoldenVll,
    Mitsubishi,
    Commodore,
    BoliWhite,
    RockCrawler,
    BoliJeep,
    FordGt40,
}
