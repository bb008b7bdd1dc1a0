-- SymbolLib 实体对应的表
CREATE TABLE SymbolLib
(
    Symbol nvarchar(50),
    CharacteristicCode nvarchar(200)
);
