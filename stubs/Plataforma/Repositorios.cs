// Stand-in for the ixvanor platform: its core and LMS repositories, over the in-memory store.
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.core.dominio.Core.DTO;
using br.ixvanor.produto.core.dominio.Core.Entidades;
using br.ixvanor.produto.core.dominio.Core.Entidades.Interfaces;
using br.ixvanor.produto.core.dominio.Core.Repositorios;
using br.ixvanor.produto.core.dominio.Produtos.LMS.Entidades;
using br.ixvanor.produto.lms.dominio.Entidades;
using br.ixvanor.produto.lms.dominio.Repositorios;
using br.ixvanor.produto.plataforma.Dados;

namespace br.ixvanor.produto.plataforma.Repositorios
{
    public class RepositorioUsuario : Repositorio<Usuario>, IRepositorioUsuario
    {
        public RepositorioUsuario(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        public IPagina<IUsuario> ObterUsuariosPaginado(FiltrosUsuariosDTO filtros, List<int> idsUsuariosExcluidos)
        {
            var usuarios = Conjunto().Where(x => x.Id > 0 && !idsUsuariosExcluidos.Contains(x.Id)
                    && (filtros.IdEmpresa == 0 || x.IdEmpresa == filtros.IdEmpresa)
                    && (string.IsNullOrEmpty(filtros.PalavraChave) || (x.Nome ?? "").ToLowerInvariant().Contains(filtros.PalavraChave.ToLowerInvariant()))
                    && (filtros.Cargos == null || !filtros.Cargos.Any() || (x.Posicao?.Cargo != null && filtros.Cargos.Contains(x.Posicao.Cargo.Id)))
                    && (filtros.Departamentos == null || !filtros.Departamentos.Any() || (x.Posicao?.Departamento != null && filtros.Departamentos.Contains(x.Posicao.Departamento.Id))))
                .OrderBy(x => x.Nome).ToList();
            var pagina = usuarios.Skip((filtros.PaginaAtual - 1) * filtros.RegistrosPorPagina).Take(filtros.RegistrosPorPagina);
            return new Pagina<IUsuario>(pagina, usuarios.Count);
        }
    }

    public class RepositorioPessoa : Repositorio<Pessoa>, IRepositorioPessoa
    {
        public RepositorioPessoa(BancoDeDados bancoDeDados) : base(bancoDeDados) { }
    }

    public class RepositorioCompetencia : Repositorio<Competencia>, IRepositorioCompetencia
    {
        public RepositorioCompetencia(BancoDeDados bancoDeDados) : base(bancoDeDados) { }
    }

    public class RepositorioCargoCompetenciaNivel : Repositorio<CargoCompetenciaNivel>, IRepositorioCargoCompetenciaNivel
    {
        public RepositorioCargoCompetenciaNivel(BancoDeDados bancoDeDados) : base(bancoDeDados) { }
    }

    public class RepositorioConfiguracoesHome : Repositorio<ConfiguracoesHome>, IRepositorioConfiguracoesHome
    {
        public RepositorioConfiguracoesHome(BancoDeDados bancoDeDados) : base(bancoDeDados) { }
    }

    public class RepositorioPublicoAlvo : Repositorio<PublicoAlvo>, IRepositorioPublicoAlvo
    {
        public RepositorioPublicoAlvo(BancoDeDados bancoDeDados) : base(bancoDeDados) { }
    }

    public class RepositorioCursoAvaliacaoPesquisa : Repositorio<CursoAvaliacaoPesquisa>, IRepositorioCursoAvaliacaoPesquisa
    {
        public RepositorioCursoAvaliacaoPesquisa(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        public CursoAvaliacaoPesquisa ObterCursoAvaliacaoPesquisaPorAvalPesquisaECurso(int idAvaliacaoPesquisa, int idCurso) =>
            Conjunto().FirstOrDefault(x => x.IdAvaliacaoPesquisa == idAvaliacaoPesquisa && x.Curso.Id == idCurso);
    }

    public class RepositorioAluno : Repositorio<Aluno>, IRepositorioAluno
    {
        public RepositorioAluno(BancoDeDados bancoDeDados) : base(bancoDeDados) { }

        public Aluno ObterPorIdPessoa(int idPessoa) => Conjunto().FirstOrDefault(x => x.Usuario.Id == idPessoa);
    }
}
