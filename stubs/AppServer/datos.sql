-- Stand-in data for the application server's stand-in (stubs/AppServer).
CREATE TABLE programas (codigo TEXT PRIMARY KEY, ruta TEXT NOT NULL);
INSERT INTO programas VALUES ('NMPRECR', '/kactus/bin/nmprecr.exe');
INSERT INTO programas VALUES ('NMLIQUI', '/kactus/bin/nmliqui.exe');
CREATE TABLE empleados (codigo INTEGER PRIMARY KEY, nombre TEXT NOT NULL, cargo TEXT);
INSERT INTO empleados VALUES (1, 'Ana Torres', 'Analista');
INSERT INTO empleados VALUES (2, 'Luis Gómez', 'Contador');
INSERT INTO empleados VALUES (3, 'Marta Ruiz', 'Gerente');
CREATE TABLE salidas (usuario TEXT, empresa TEXT, programa TEXT);
CREATE TABLE rmt (empresa TEXT, datos TEXT);
