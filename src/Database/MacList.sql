CREATE TABLE MacList (
    SerialNumber nvarchar(50) NOT NULL,
    MAC nvarchar(12) NOT NULL,
    WirelessMAC nvarchar(12) NOT NULL,
    TVSize int NOT NULL,
    CreateDt datetime NOT NULL,
    CreateBy nvarchar(50) NOT NULL,
    Vaild int NOT NULL,
    ReasonCode int NOT NULL,
    ActivityNo int NOT NULL
);
