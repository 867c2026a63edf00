-- The example's SQL data: make it with  sqlite3 example/data/raporty.db < example/data/raporty.sql
create table Dok (Id INTEGER, Nazwa TEXT, SrcDoc INTEGER, Obrazek TEXT);
create table Linie (Id INTEGER, Linia TEXT);
insert into Dok values (1, 'Okno uchylne', 7, 'A-100'), (2, 'Okno rozwierne', 7, 'B-200'), (3, 'Drzwi balkonowe', 8, 'C-300');
insert into Linie values (1, 'Rama PCV'), (1, 'Szyba zespolona'), (2, 'Rama PCV'), (3, 'Prog aluminiowy');
